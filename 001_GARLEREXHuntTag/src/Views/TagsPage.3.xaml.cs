using System;
using GARLEREX.HuntTag.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("Action", "Action")]
    public partial class TagsPage : ContentPage
    {
        TagsViewModel vm;
        /// <summary>
        /// The view model is injected and becomes the binding context, so every binding on the page
        /// resolves against it.
        /// </summary>
        public TagsPage(TagsViewModel vm)
        {
            InitializeComponent();
            BindingContext = this.vm = vm;
        }

        /// <summary>
        /// This handler takes sender and event args and hides nothing, so it runs only if something
        /// subscribes it to an event.
        /// </summary>
        protected async void OnAppearing(object sender, EventArgs e)
        {
            await vm.LoadHuntDetails();
        }

        static DataTemplate CreateTagDetailsTemplate()
        {
            // The factory runs once per rendered item, so every control below is bound to that
            // item rather than to the page view model.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout();
                layout.SetBinding(VisualElement.IsVisibleProperty, nameof(TagDetailsListViewModel.IsVisible));

                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.LegalHuntStartDateLabel)));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.PurchaseDateLabel)));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.LegalDates)));
                // This path reaches into a nested Tag object on the item, so a null Tag leaves the
                // label empty.
                layout.Children.Add(CreateDetailLabel("Tag.SaleDate"));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.PermitNumberLabel)));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.LegalSpeciesLabel)));
                layout.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.HuntNumberPermitNumber)));
                layout.Children.Add(CreateDetailLabel("Tag.HuntDescription"));

                // A header and its section share one visibility path, so they always appear and
                // disappear together.
                layout.Children.Add(CreateSectionHeader(nameof(TagDetailsListViewModel.ShowTagValidationCodes)));
                var validationCodes = CreateSection(nameof(TagDetailsListViewModel.ShowTagValidationCodes));
                validationCodes.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.ValidationNumberLabel)));
                layout.Children.Add(validationCodes);

                var transportationButton = new Button();
                transportationButton.SetBinding(Button.TextProperty, nameof(TagDetailsListViewModel.TransportationButtonText));
                transportationButton.SetBinding(VisualElement.IsVisibleProperty, nameof(TagDetailsListViewModel.ShowTransportationButton));
                // The "." path hands the whole item to the command as its parameter; no Command is
                // bound here.
                transportationButton.SetBinding(Button.CommandParameterProperty, ".");
                layout.Children.Add(transportationButton);

                layout.Children.Add(CreateSectionHeader(nameof(TagDetailsListViewModel.ShowTransportationCodes)));
                var transportationCodes = CreateSection(nameof(TagDetailsListViewModel.ShowTransportationCodes));
                transportationCodes.Children.Add(CreateDetailLabel(nameof(TagDetailsListViewModel.TransportationNumberPrimaryPermitLabel)));
                layout.Children.Add(transportationCodes);

                layout.Children.Add(CreateSectionHeader(nameof(TagDetailsListViewModel.ShowSecondTransportationCode)));
                var secondTransportationCode = CreateSection(nameof(TagDetailsListViewModel.ShowSecondTransportationCode));
                // This label has no text binding, only IsEnabled, so it shows no code of its own.
                var secondCodeLabel = new Label();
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
            // Every detail label greys out together through the item's IsEnabled flag.
            label.SetBinding(VisualElement.IsEnabledProperty, nameof(TagDetailsListViewModel.IsEnabled));
            return label;
        }

        static View CreateSectionHeader(string visibilityPath)
        {
            var header = new Label();
            header.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            var tap = new TapGestureRecognizer();
            // The tap carries the item as its parameter, but no command is bound, so tapping runs
            // nothing from this code.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            header.GestureRecognizers.Add(tap);
            return header;
        }

        static StackLayout CreateSection(string visibilityPath)
        {
            var section = new StackLayout();
            section.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return section;
        }
    }
}
