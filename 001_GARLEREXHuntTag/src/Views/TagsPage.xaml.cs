/*
 * Code-behind for the Shell page that shows the tags of one customer at a time. Swipes, taps and
 * the Action query value move a shared position through the view model's Customers list. Each move
 * sets the current customer, switches the parent or dependent frame style and repopulates the
 * tags. When each card binds, it gets a visual state and a label color from the tag's validity and
 * the app theme. Messages and the CustomerChanged event set static flags or process new data, and
 * InternalForceLayoutUpdate reads and clears those flags when the page appears.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;

using GARLEREX.HuntTag.ViewModels;
using GARLEREX.HuntTag.Settings;
using GARLEREX.HuntTag.Controls;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.Library.Helpers;
using GARLEREX.HuntTag.Apis;
using GARLEREX.Library.Diagnostics;

using System.Text.Json;

namespace GARLEREX.HuntTag.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("Action", "Action")]
    public partial class TagsPage : ContentPage
    {
        /// <summary>
        /// Exposes the view model created or injected by a constructor, so other code can reach it
        /// without casting BindingContext.
        /// </summary>
        public TagsViewModel TagsViewModel => _tagsViewModel;
        
        /// <summary>
        /// Assigned together with BindingContext in both constructors, so the page and its bindings
        /// use the same instance.
        /// </summary>
        private TagsViewModel _tagsViewModel;
        /// <summary>
        /// Static, so it is shared by every TagsPage instance and by RegisterPostInit, which sets
        /// it without a page. InternalForceLayoutUpdate clears it after the first appearance has
        /// passed.
        /// </summary>
        private static bool _resetCustomerIdentification = false;
        /// <summary>
        /// Static and true until the first InternalForceLayoutUpdate after the app starts, so that
        /// branch runs once per process, not once per page.
        /// </summary>
        private static bool _initiallyShowCustomerIdentification = true;
        /// <summary>
        /// Static index into Customers. HandlePositionChange keeps it at 0 or above, and
        /// ScrollToCustomerPosition stores it only when it is below Customers.Count.
        /// </summary>
        private static int _currentCustomerPosition = 0;
        /// <summary>
        /// Holds the last raw Action query value; only the setter reads it.
        /// </summary>
        private string _action; 

        public TagsPage()
        {
            try
            {
                InitializeComponent();
                BindingContext = _tagsViewModel = new TagsViewModel();

                // Setting the flag here means the first appearance takes the initial branch of
                // InternalForceLayoutUpdate and a later appearance takes the reset branch.
                _resetCustomerIdentification = true;
                // The returned task is not awaited. With an empty Customers list the call does
                // nothing.
                ScrollToCustomerPosition(0);

                NewDataRow.IsVisible = false;

                ApplyEmptyViewStyle();
                
                // Starts with the parent style; ScrollToCustomerPosition switches it for each
                // selected customer.
                this.Resources["CustomerIdentificationFrameStyle"] 
                    = Helpers.ResourceManager.ParentCustomerStyle;

                App.HandleTagsNoDataNavigation(false, "//TagsPage/TagsNoDataPage", ".ctor");

                // The bool sent with this message is ignored. The handler only marks the customer
                // identification for reset on the main thread.
                MessagingCenter.Subscribe<ICustomerApi,
                                          bool>
                        (this, "EnableTagsTopLevelView", (app, reset) =>
                        {
                            Device.BeginInvokeOnMainThread(() => 
                            {
                                _resetCustomerIdentification = true;
                            });
                        });

                MessagingCenter.Subscribe<ICustomerApi>
                        (this, "NewDataInDatabase", (app) =>
                        {
                            Device.BeginInvokeOnMainThread(() => 
                            {
                                // DisplayNewDataUI dispatches to the main thread again before
                                // processing the tag changes.
                                DisplayNewDataUI();
                            });
                        });

                _tagsViewModel.ShowVersionUpdate = false; 
            }
            catch (Exception exception)
            {
                // Any failure in setup is reported here, so the page is still created and later
                // steps may run on a partly initialized view.
                App.HandleException(exception,
                                    $"Exception in {nameof(TagsPage)} constructor.",
                                    ".ctor");
            }
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppCenterService.Current.OpenedPage(this);
            // The view model's own appearing logic runs before the layout pass below, which reads
            // its Customers list.
            _tagsViewModel.OnAppearing();
            
            InternalForceLayoutUpdate();
            // Reset on every appearance, after InternalForceLayoutUpdate has updated the view
            // model's language content.
            EmptyViewTextSpan.Text = GARLEREX.HuntTag.Resources.AppResources.TagsEmptyViewSpan;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _tagsViewModel.OnDisappearing();
        }

        private void DisplayNewDataUI() 
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Runs as an async lambda, so the caller does not wait for ProcessTagChanges to
                // finish.
                await _tagsViewModel.ProcessTagChanges();
            });
        }

        private void ShowVersionUpdate()
        {
            var animator = new AnimationHelper();

            // The flag is set before the animation starts and cleared in the continuation. The
            // continuation runs whether the animation task completes or faults.
            _tagsViewModel.ShowVersionUpdate = true;

            animator.AnimateInOut(VersionUpdate, 2000, 5000, 1000)
                .ContinueWith(c => {
                    _tagsViewModel.ShowVersionUpdate = false;
                });
        }

        private void ApplyEmptyViewStyle()
        {
            Xamarin.Forms.Style style;
            
            // The limit is inclusive: a height of 800 gets SmallTagsEmptyView, and 801 gets
            // EmptyViewBase. Both keys must exist in the application resources or the cast throws.
            if (DisplayInfoHelper.Height <= 800)
            {
                style = (Xamarin.Forms.Style) Application.Current.Resources["SmallTagsEmptyView"];
            }
            else
            {
                style = (Xamarin.Forms.Style) Application.Current.Resources["EmptyViewBase"];
            }
            EmptyViewText.Style = style;

        }

        async void ProcessNewDataArrival_Clicked (object sender, EventArgs e)
        {
            // This handler and NewDataImage_Clicked share ProcessNewData, so the banner and the
            // image act the same way.
            await ProcessNewData();
        }

        async void NewDataImage_Clicked (object sender, EventArgs e)
        {
            await ProcessNewData();
        }
        
        async void ToolbarHelp_Clicked (object sender, EventArgs e)
        {
            // Shell navigation to the help route, with the text after "?" passed as its query.
            await App.GoToAsync("HelpPage?HelpPage");
        }
        
        void DataTemplateTopStack_BindingContextChanged(object sender, System.EventArgs e)
        {
            try {
            // The sender must be the template's Grid; a different type makes the cast throw, and
            // the catch below reports it.
            var grid = (Grid) sender;
            var card = (Frame) grid.FindByName("TagCardFrame");

            // Returns early when the grid has no element named TagCardFrame or no bound item, and
            // leaves the card styled as it was.
            if (card == null)
            {
                return;
            }

            var tagDetails = (TagDetailsListViewModel) grid.BindingContext;
            
            if (tagDetails == null)
            {
                return;
            }

            // Runs before the color step because tagIsValid, set even for invisible cards, feeds
            // CalculatePrimaryTextColor.
            CalculateTagVisualState(tagDetails, out var visualState, out var tagIsValid);

            VisualStateManager.GoToState(card, visualState);

            var primaryTextColor = CalculatePrimaryTextColor(tagDetails, tagIsValid);
            
            // Every name listed here must exist in the template. FindByName returns null for a
            // missing name, so ChangeLabelStyle throws and the catch reports it.
            ChangeLabelStyle(grid, "LegalHuntDateStartLabel", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "PurchaseDateLabel", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "LegalDates", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "SaleDateLabel", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "PermitNumberLabel", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "LegalSpeciesLabel", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "PermitNumber", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "HuntDescription", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "ValidationCodes", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "ExpiredTagLabel", tagDetails, primaryTextColor);
 
            ChangeLabelStyle(grid, "TransportationCarcassCode", tagDetails, primaryTextColor);
            ChangeLabelStyle(grid, "TransportationHeadCode", tagDetails, primaryTextColor);
            }
            catch (Exception exception)
            {
                App.HandleException(exception,
                                        $"Exception in {nameof(TagsPage)} applying card and label styles.",
                                        nameof(DataTemplateTopStack_BindingContextChanged));
            }
        }

        static void CalculateTagVisualState(TagDetailsListViewModel tagDetails, out string visualState, out bool tagIsValid)
        {
            // A tag counts as valid only if TagIsValid is true and the tag is not used. An
            // invisible item gets "Invisible" whatever its validity, so visibility wins.
            visualState = "Invalid";
            tagIsValid = tagDetails.TagIsValid && !tagDetails.Tag.IsTagUsed;
            if (!tagDetails.IsVisible)
            {
                visualState = "Invisible";
                return;
            }
            visualState = tagIsValid ? "Valid" : "Invalid";
        }

        static Color CalculatePrimaryTextColor(TagDetailsListViewModel tagDetails, bool tagIsValid)
        {
            // Result by case: in the light theme, valid gives PrimaryTextColorOnLight and invalid
            // gives PrimaryTextColorOnDark. In the dark theme, valid gives OnDark. Invalid gives
            // OnDark when validation codes are shown or the questionnaire is answered, and OnLight
            // otherwise.
            var lightColor = (Color) Application.Current.Resources["PrimaryTextColorOnLight"];
            var darkColor = (Color) Application.Current.Resources["PrimaryTextColorOnDark"];
            Color primaryTextColor;
            if (Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                if (tagIsValid)
                {
                    primaryTextColor = darkColor;
                }
                else
                {
                    if (tagDetails.ShowTagValidationCodes || tagDetails.QuestionnaireAnswered())
                    {
                        primaryTextColor = darkColor;
                    }
                    else
                    {
                        primaryTextColor = lightColor;
                    }
                }
            }
            else
            {
                primaryTextColor = tagIsValid ? lightColor : darkColor;
            }

            return primaryTextColor;
        }

        void ChangeLabelStyle(Grid stackLayout, string labelName, TagDetailsListViewModel tagDetails, Color primaryTextColor)
        {
            // Only the text color changes; the label's style is left as it is.
            Label label = (Label) stackLayout.FindByName(labelName);
            label.TextColor = primaryTextColor;
        }
        
        async void Login_Clicked (object sender, EventArgs e)
        {
            await App.GoToAsync("LoginPage");
        }
        
        async void TapGestureRecognizer_Tapped (object sender, EventArgs e)
        {
            // Completes at once and changes no state; the two swipe handlers below do the same.
            await System.Threading.Tasks.Task.CompletedTask;
        }

        async void LegalHuntDateStartLabel_OnSwiped (object sender, EventArgs e)
        {
            await System.Threading.Tasks.Task.CompletedTask;
        }

        async void LegalHunt2DateStartLabel_OnSwiped (object sender, SwipedEventArgs e)
        {
            await System.Threading.Tasks.Task.CompletedTask;
        }

        void  HandlePositionChange(int change)
        {
            // The position moves by the step and wraps at either end: with three customers,
            // position 2 plus 1 wraps to 0, and position 0 minus 1 wraps to 2.
            if (_currentCustomerPosition + change >= _tagsViewModel.Customers.Count)
            {
                _currentCustomerPosition = 0;
                return;
            }

            // An empty list is also handled: with Count 0, plus 1 returns 0 from the first branch,
            // and minus 1 gives -1, which Math.Max lifts to 0.
            _currentCustomerPosition += change;
            if (_currentCustomerPosition >= _tagsViewModel.Customers.Count)
            {
                _currentCustomerPosition = 0;
            }
            if (_currentCustomerPosition < 0)
            {
                _currentCustomerPosition = Math.Max(_tagsViewModel.Customers.Count - 1, 0);
            }
        }

        async void SwipeCustomerRight_Swiped (object sender, SwipedEventArgs e)
        {
            // The position is logged before and after the change, so the wrap can be traced in
            // debug logs.
            App.AppLogger.LogDebug($"{nameof(SwipeCustomerRight_Swiped)} - Current Position: {_currentCustomerPosition}");
            HandlePositionChange(1);
            App.AppLogger.LogDebug($"{nameof(SwipeCustomerRight_Swiped)} - New Position: {_currentCustomerPosition}");
            
            await ScrollToCustomerPosition(_currentCustomerPosition);
        }

        async void SwipeCustomerLeft_Swiped (object sender, SwipedEventArgs e)
        {
            App.AppLogger.LogDebug($"{nameof(SwipeCustomerLeft_Swiped)} - Current Position: {_currentCustomerPosition}");
            // Moves one step back and wraps from the first customer to the last.
            HandlePositionChange(-1);
            App.AppLogger.LogDebug($"{nameof(SwipeCustomerLeft_Swiped)} - New Position: {_currentCustomerPosition}");
            
            await ScrollToCustomerPosition(_currentCustomerPosition);
        }
        
        async void CustomersTap_Tapped (object sender, EventArgs e)
        {
            App.AppLogger.LogDebug($"{nameof(CustomersTap_Tapped)} - Current Position: {_currentCustomerPosition}");
            // A tap moves forward like a right swipe.
            HandlePositionChange(1);
            App.AppLogger.LogDebug($"{nameof(CustomersTap_Tapped)} - New Position: {_currentCustomerPosition}");
            
            await ScrollToCustomerPosition(_currentCustomerPosition);
        }

        private async Task ProcessNewData()
        {
            var animate = new AnimationHelper();
            // The banner fades out before the flag is cleared and the data is repopulated, so it
            // does not vanish abruptly when NewDataArrived turns false.
            await animate.FadeOut(ProcessNewDataArrival);
            _tagsViewModel.NewDataArrived = false;
            await _tagsViewModel.PopulateCustomersAndTagsAsync();
        }

        public string Action
        {
            // Shell fills this from the Action query value through QueryProperty. Example:
            // "ReloadData" reloads App.CurrentCustomerId. "ReloadData_42" does not end with
            // "ReloadData", so the second branch parses "42" and reloads customer 42.
            // "ReloadData_0" and "ReloadData_x" do nothing.
            set
            {
                _action = value;
                if (!string.IsNullOrEmpty(_action))
                {
                    if (_action.EndsWith("ReloadData"))
                    {
                        ReloadData(App.CurrentCustomerId);
                        return;
                    }
                    else if (_action.Contains("ReloadData_"))
                    {
                        var position = _action.LastIndexOf('_');
                        // Incrementing the index of the last underscore skips the underscore
                        // itself, so the range holds only the digits after it.
                        if (Int32.TryParse(_action[++position..(_action.Length)], out var id))
                        {
                            // Ids of 0 or below are ignored.
                            if (id > 0)
                            {
                                ReloadData(id);
                            }
                        }
                    }
                }
            }
        }
        private async Task ReloadData(int customerId)
        {
            // Times the method when Startup.AppOptions.TimeMethods allows it; End sits in finally
            // so timing stops even when the reload throws.
            var mc = new MethodContext(App.AppLogger, Startup.AppOptions.TimeMethods);
            try
            {
                // ScrollToCustomer returns void, so the fetch below starts without waiting for the
                // scroll and tag population to finish.
                ScrollToCustomer(customerId);
                App.AppLogger.LogDebug<TagsPage>($"{nameof(TagsPage)} - reloading CustomerId - {customerId}.");
                await App.CustomerApi.GetCustomerAsync(customerId);
                // Runs only after the customer fetch has completed; the validity of the customer
                // id is passed through.
                await AppShell.ClearPageData(this, App.IsValidCustomerId);
                App.AppLogger.LogDebug<TagsPage>($"{nameof(TagsPage)} - finished reloading CustomerId - {customerId}.");
            }
            catch (Exception exception)
            {
                App.HandleException(exception,
                                    "Exception in " +
                                    $"{nameof(TagsPage)} reloading CustomerId - {App.CurrentCustomerId}.",
                                    nameof(ReloadData));
            }
            finally
            {
                mc.End();
            }
        }

        private async void ScrollToCustomer(int customerId)
        {
            // An id that is not found maps to position 0, so the first customer is shown.
            var position = FindCustomerPosition(customerId);
            await ScrollToCustomerPosition(position);
        }

        private int FindCustomerPosition(int customerId)
        {
            var position = 0;
            // Returns the first match. With ids [7, 12, 7], id 7 gives 0, and id 99 gives the
            // default 0.
            for (var i = 0; i < _tagsViewModel.Customers.Count; i++)
            {
                if (_tagsViewModel.Customers[i].CustomerId == customerId)
                {
                    position = i;
                    break;
                }
            }
            return position;
        }
 
        private async Task ScrollToCustomerPosition(int position)
        {
            // Positions at or beyond Count are ignored and leave both the stored position and the
            // current customer unchanged.
            if (position < _tagsViewModel.Customers.Count)
            {
                _currentCustomerPosition = position;
                // Inside the guard, a position of 0 or above always selects Customers[position].
                var customerIdentification = _tagsViewModel.Customers.Count - 1 >= position ?
                    _tagsViewModel.Customers[position] : null;
                _tagsViewModel.CurrentCustomerIdentification = customerIdentification;

                App.AppLogger.LogDebug("ScrollToCustomerPosition - " 
                        + GeneralHelper.FormatWithNewLineTabs(2, 1)
                        + "CUSTOMER CHANGE"
                        + $"{GeneralHelper.FormatWithNewLineTabs(1, 1)}Position: {position}, "
                        + $"{GeneralHelper.FormatWithNewLineTabs(1, 1)}CustomerId: {_tagsViewModel.CurrentCustomerIdentification.CustomerId}, "
                        + GeneralHelper.FormatWithNewLineTabs(1, 1)
                        + "FullName: " + _tagsViewModel.CurrentCustomerIdentification.Customer.FullName() + " "
                        + GeneralHelper.FormatWithNewLineTabs(1, 1)
                        + "FullAddress: " + _tagsViewModel.CurrentCustomerIdentification.FullAddress);

                // The frame style is swapped in the page resources, so every element that uses
                // CustomerIdentificationFrameStyle restyles at once.
                if (customerIdentification.IsParent)
                {
                    this.Resources["CustomerIdentificationFrameStyle"] 
                        = Helpers.ResourceManager.ParentCustomerStyle;
                }
                else
                {
                    this.Resources["CustomerIdentificationFrameStyle"] 
                        = Helpers.ResourceManager.DependentCustomerStyle;
                }

                // Tags are repopulated after the current customer is set, so they belong to the
                // new selection.
                await _tagsViewModel.PopulateTags();
            }
        }
        
        private void InternalForceLayoutUpdate()
        {
            // Order: language content first, then API syncing is unlocked, then the connected
            // state is refreshed from App.IsValidCustomerId.
            _tagsViewModel.UpdateLanguageContent();
            App.AppLogger.LogDebug<TagsPage>($"{nameof(TagsPage)} - {nameof(InternalForceLayoutUpdate)} started - {nameof(_initiallyShowCustomerIdentification)}: {_initiallyShowCustomerIdentification}, " 
                + $"{nameof(_resetCustomerIdentification)}: {_resetCustomerIdentification}.");
            App.UnlockAPISyncing();
            
            _tagsViewModel.UpdateConnectedToCustomerAccount(App.IsValidCustomerId);

            // The initial branch clears only its own flag. A reset requested before the first
            // appearance, as in the constructor, is consumed at the next appearance. Both branches
            // only log and clear flags.
            if (_initiallyShowCustomerIdentification)
            {
                App.AppLogger.LogDebug<TagsPage>($"{nameof(TagsPage)} - InternalForceLayoutUpdate initially show customer identification - {nameof(TopLevelGridStack.IsVisible)}: {TopLevelGridStack.IsVisible}, "
                        + $"{nameof(TopLevelGridStack.HeightRequest)}: {TopLevelGridStack.HeightRequest}, {nameof(_tagsViewModel.Customers.Count)}: {_tagsViewModel.Customers.Count}.");
                _initiallyShowCustomerIdentification = false;
            }
            else if (_resetCustomerIdentification) 
            {
                App.AppLogger.LogDebug<TagsPage>($"{nameof(TagsPage)} - InternalForceLayoutUpdate reset customer identification - {nameof(TopLevelGridStack.IsVisible)}: {TopLevelGridStack.IsVisible}, "
                        + $"{nameof(TopLevelGridStack.HeightRequest)}: {TopLevelGridStack.HeightRequest}, {nameof(_tagsViewModel.Customers.Count)}: {_tagsViewModel.Customers.Count}.");
                _resetCustomerIdentification = false;
                _initiallyShowCustomerIdentification = false;
            }
            App.AppLogger.LogDebug<TagsPage>($"{nameof(TagsPage)} - InternalForceLayoutUpdate finished.");
        }

        public void ForceLayoutUpdate()
        {
            // Public entry point so code outside the page can run the same layout pass as
            // OnAppearing.
            InternalForceLayoutUpdate();
        }

        public void ResetCustomer()
        {
            try
            {
                // Failures are reported through App.HandleException instead of reaching the
                // caller.
                _tagsViewModel.ResetCustomer();
            }
            catch (Exception exception)
            {
                App.HandleException(exception,
                                    $"Exception in {nameof(TagsPage)} resetting the customer.",
                                    nameof(ResetCustomer));
            }
        }
        
        private async Task SetFakeDate(DateTime fakeCurrentDate, Tag tag)
        {
            // The date is converted to local time before formatting. For example, 2 January of a
            // year is stored as "01/02/" followed by the four-digit year.
            var overrideDate = fakeCurrentDate.ToLocalTime().ToString("MM/dd/yyyy");
            await SecureSettings.SetCurrentDate(overrideDate);
            _tagsViewModel.UpdateFakeDate();
            // The "///" route is absolute in Shell. The Action value takes the "ReloadData_"
            // branch of the setter, which reloads that tag's customer.
            await App.GoToAsync($"///{nameof(TagsPage)}?Action=ReloadData_{tag.CustomerId}");

            await App.ShowAlert("Fake Date", $"The Fake Date has been set and is now: [{overrideDate}].");
        }

        string GetJsonForDisplay(string heading, object data)
        {
            // The underline is a prefix of 25 dashes as long as the heading, so "Tag" gets "---".
            // A heading longer than 25 characters makes Substring throw.
            var underline = "-------------------------".Substring(0, heading.Length);
            var json = GeneralHelper.NewtonsoftJsonStringify(data, Formatting.Indented);
            return $"{Environment.NewLine}{heading}{Environment.NewLine}{underline}" +
                   $"{Environment.NewLine}{json}{Environment.NewLine}";
        }

        async void PortalAccount_Clicked (object sender, EventArgs e)
        {
            // Opens the portal login page set in Startup.AppOptions.
            await AppShell.LaunchWebPage(Startup.AppOptions.PortalLoginPage);
        }

        /// <summary>
        /// Subscribes through the service locator, so it must run only after
        /// Startup.ServiceProvider is set and ICustomerApi is registered; repeated
        /// calls add duplicate handlers.
        /// </summary>
        public static void RegisterPostInit() => Startup.ServiceProvider.GetRequiredService<ICustomerApi>().CustomerChanged += (app, reset) =>
            Device.BeginInvokeOnMainThread(() =>
            {
                // Static field, so the flag is set even when no page instance exists yet; the
                // reset value sent with the event is ignored.
                _resetCustomerIdentification = true;
            });
    

        public TagsPage(TagsViewModel vm)
        {
            // Only the component and binding context are set up here. The subscriptions, flags and
            // initial style set by the parameterless constructor are not.
            InitializeComponent();
            BindingContext = _tagsViewModel = vm;
        }

        /// <summary>
        /// An event-handler overload, not the OnAppearing override; it reloads all customers and
        /// tags.
        /// </summary>
        protected async void OnAppearing(object sender, EventArgs e)
        {
            await _tagsViewModel.PopulateCustomersAndTagsAsync();
        }

        static DataTemplate CreateTagDetailsTemplate()
        {
            // Builds the tag detail layout in code. Bindings use paths relative to the bound
            // TagDetailsListViewModel, and nested paths such as "Tag.SaleDate" reach into its Tag.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout();
                layout.SetBinding(VisualElement.IsVisibleProperty, nameof(TagDetailsListViewModel.IsVisible));

                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.LegalHuntStartDateLabel)));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.PurchaseDateLabel)));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.LegalDates)));
                layout.Children.Add(CreateDetailLabel("Tag.SaleDate"));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.PermitNumberLabel)));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.LegalSpeciesLabel)));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.HuntNumberPermitNumber)));
                layout.Children.Add(CreateDetailLabel("Tag.HuntDescription"));

                // Each header binds its visibility to the same flag as its section, so the header
                // and its content show and hide together.
                layout.Children.Add(CreateSectionHeader(nameof(TagDetailsListViewModel.ShowTagValidationCodes)));
                var validationCodes = CreateSection(nameof(TagDetailsListViewModel.ShowTagValidationCodes));
                validationCodes.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.ValidationNumberLabel)));
                layout.Children.Add(validationCodes);

                var transportationButton = new Button();
                transportationButton.SetBinding(Button.TextProperty, nameof(TagDetailsListViewModel.TransportationButtonText));
                transportationButton.SetBinding(VisualElement.IsVisibleProperty, nameof(TagDetailsListViewModel.ShowTransportationButton));
                // The "." path passes the bound item itself as the command parameter.
                transportationButton.SetBinding(Button.CommandParameterProperty, ".");
                layout.Children.Add(transportationButton);

                layout.Children.Add(CreateSectionHeader(nameof(TagDetailsListViewModel.ShowTransportationCodes)));
                var transportationCodes = CreateSection(nameof(TagDetailsListViewModel.ShowTransportationCodes));
                transportationCodes.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.TransportationNumberPrimaryPermitLabel)));
                layout.Children.Add(transportationCodes);

                layout.Children.Add(CreateSectionHeader(nameof(TagDetailsListViewModel.ShowSecondTransportationCode)));
                var secondTransportationCode = CreateSection(nameof(TagDetailsListViewModel.ShowSecondTransportationCode));
                var secondCodeLabel = new Label();
                // This label binds only IsEnabled and no text.
                secondCodeLabel.SetBinding(VisualElement.IsEnabledProperty, nameof(TagDetailsListViewModel.IsEnabled));
                secondTransportationCode.Children.Add(secondCodeLabel);
                layout.Children.Add(secondTransportationCode);

                return layout;
            });
        }

        static Label CreateDetailLabel(string textPath)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, textPath);
            // Every detail label follows the item's IsEnabled, so disabling the item disables all
            // its labels.
            label.SetBinding(VisualElement.IsEnabledProperty, nameof(TagDetailsListViewModel.IsEnabled));
            return label;
        }

        static View CreateSectionHeader(string visibilityPath)
        {
            var header = new Label();
            header.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            var tap = new TapGestureRecognizer();
            // A tap on the header passes the bound item as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            header.GestureRecognizers.Add(tap);
            return header;
        }

        static StackLayout CreateSection(string visibilityPath)
        {
            var section = new StackLayout();
            // The section is shown or hidden only by the bound flag.
            section.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return section;
        }
    }
}
