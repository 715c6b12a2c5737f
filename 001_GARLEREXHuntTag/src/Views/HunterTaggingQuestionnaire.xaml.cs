/*
 * Code-behind for a hunter's tag questionnaire page, driven by a tag view model that is built when
 * navigation supplies SelectedTagId and TaggingMode. The TaggingMode setter loads the hunt data
 * synchronously, makes the view model the BindingContext, builds one button per over-the-counter
 * unit and clears the static HasInitialized flag. OnAppearing then sizes the unit grid and the
 * radio-button lists from the loaded collections and, on the first appearance after a load, checks
 * both antler-broken "No" buttons. Most answer handlers write the choice into CurrentTagDetails
 * and then broadcast "ValidateQuestionnaire" through MessagingCenter with App.CustomerApi as
 * sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Controls;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.Library.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views
{
    [QueryProperty(nameof(SelectedTagId), nameof(SelectedTagId))]
    [QueryProperty(nameof(TaggingMode), nameof(TaggingMode))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HunterTaggingQuestionnaire : ContentPage
    {
        /// <summary>
        /// Created in the constructor but only becomes the BindingContext once the TaggingMode
        /// setter has loaded the hunt data.
        /// </summary>
        private TagItemViewModel _tagItemViewModel;
        /// <summary>
        /// Re-entrancy flag shared by the checkbox and stepper handlers: it is raised before their
        /// work and lowered in their finally blocks.
        /// </summary>
        private bool isUpdatingControl;
        /// <summary>
        /// Tracks whether the over-the-counter unit list is shown; UpdateShowHideButton reads it to
        /// choose the button text.
        /// </summary>
        bool showUnits = true;
        /// <summary>
        /// Height of one row of the unit grid, which holds three units per row.
        /// </summary>
        const int GMURowHeight = 170;
        const int RADIOBUTTONROWHEIGHT = 35;
        /// <summary>
        /// Static, so it is shared by every instance of the page; it makes the antler defaults
        /// apply only on the first OnAppearing after ResetPage.
        /// </summary>
        private static bool HasInitialized;


        public HunterTaggingQuestionnaire()
        {
            InitializeComponent();
           
            _tagItemViewModel = new TagItemViewModel();
        }
        
        /// <summary>
        /// Called from the TaggingMode setter after a fresh load, so the next appearance re-applies
        /// the antler defaults.
        /// </summary>
        public void ResetPage()
        {
            HasInitialized = false;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // All three lists are collapsed to zero height and the units button is hidden first,
            // so without tag details the page stays collapsed.
            CalculateGMUSectionHeight();
            SubSpeciesView.HeightRequest = 0;
            SpeciesClassView.HeightRequest = 0;
            ArcheryWeaponView.HeightRequest = 0;
            ShowUnitsButton.IsVisible = false;

            if (_tagItemViewModel?.CurrentTagDetails != null)
            {
                // Each list gets one row more than its item count at 35 each; for example, 3
                // subspecies give 4 × 35 = 140.
                CalculateRadioButtonCollectionHeight(SubSpeciesView, _tagItemViewModel.CurrentTagDetails.SubSpeciesList.Count + 1);
                CalculateRadioButtonCollectionHeight(SpeciesClassView, _tagItemViewModel.CurrentTagDetails.SpeciesClassDetailList.Count + 1);
                CalculateRadioButtonCollectionHeight(ArcheryWeaponView, _tagItemViewModel.CurrentTagDetails.ArcheryWeaponList.Count + 1);
                // Over-the-counter units and their toggle show only for non-draw hunts; showUnits
                // restarts at true on every appearance.
                OTCUnits.IsVisible = !(_tagItemViewModel.CurrentTagDetails.Tag.IsDrawHunt);
                ShowUnitsButton.IsVisible = !_tagItemViewModel.CurrentTagDetails.Tag.IsDrawHunt;
                showUnits = true;
                UpdateShowHideButton();

                // Skipped on later appearances, such as returning from the help page, so answers
                // already picked are kept.
                if(!HasInitialized)
                {
                    DefaultLeftAntlerBroken();
                    DefaultRightAntlerBroken();
                }
            }

            // Set even when there are no tag details, so the defaults are not applied on a later
            // appearance until ResetPage runs again.
            HasInitialized = true;
        }

        void DefaultLeftAntlerBroken()
        {
            // Checking the "No" button also raises LeftAntlerBrokenRadioNo_CheckedChanged if it
            // was not already checked, which calls HandleLeftAntlerAnswerNo and empties the "Yes"
            // button's Value.
            _tagItemViewModel.CurrentTagDetails.LeftAntlerBrokenRadio = MagicValues.RADIO_VALUE_ONE;
            LeftAntlerBrokenRadioNo.IsChecked = true;
        }

        void DefaultRightAntlerBroken()
        {
            _tagItemViewModel.CurrentTagDetails.RightAntlerBrokenRadio = MagicValues.RADIO_VALUE_TWO;
            RightAntlerBrokenRadioNo.IsChecked = true;
        }

        /// <summary>
        /// Three units per row: 7 units give Ceiling(7 / 3) = 3 rows, times 170 = 510. Decimals
        /// keep the fraction that integer division would drop. Zero units give 0, and a null list
        /// leaves the height unchanged.
        /// </summary>
        public void CalculateGMUSectionHeight()
        {
            if (_tagItemViewModel?.CurrentTagDetails?.GMUList != null)
            {
                decimal unitCount = _tagItemViewModel.CurrentTagDetails.GMUList.Count;
                decimal numberToDivideBy = 3;
                int gmuHeight = (int)Math.Ceiling(unitCount / numberToDivideBy) * GMURowHeight;
                GMUSView.HeightRequest = gmuHeight;
            }
        }

        void CalculateRadioButtonCollectionHeight(View view, int count)
        {
            view.HeightRequest = count * RADIOBUTTONROWHEIGHT;
        }

        private bool _taggingMode;
        public string TaggingMode
        {
            set
            {
               
                // A value that fails to parse leaves _taggingMode false.
                bool.TryParse(value, out _taggingMode);

                try
                {
                    // Blocks until setup completes, so the binding and unit buttons below see
                    // loaded data. It passes whatever _selectedTagId holds at this moment, which
                    // is null if that query property has not been set yet.
                    AsyncHelpers.RunSync(async () => await _tagItemViewModel.SetupHuntData(_taggingMode, _selectedTagId));
                    BindingContext = _tagItemViewModel;
                    _tagItemViewModel.SetCustomerIdentificationTemplate(this.CustomerIdentification, _tagItemViewModel.TagCustomerIdentification);
                    PopulateOtcUnits();
                    ResetPage();
                    App.LockAPISyncing();
                }
                catch (Exception ex)
                {
                    // On failure the page keeps its previous BindingContext, and neither ResetPage
                    // nor the sync lock runs.
                    App.AppLogger.LogWarning<HunterTaggingQuestionnaire>(ex, $"Failed to setup the hunt data. TagId: {_selectedTagId ?? "TAG ID UNKNOWN"}");
                }
            }
        }

        private string _selectedTagId;
        /// <summary>
        /// Write-only; it only stores the id that the TaggingMode setter later passes to setup.
        /// </summary>
        public string SelectedTagId
        {
            set
            {
                _selectedTagId = value;
            }
        }

        /// <summary>
        /// One button per over-the-counter unit of the tag; a tapped unit is added to the units
        /// hunted and its button hides until the unit is removed again.
        /// </summary>
        void PopulateOtcUnits()
        {
            // Cleared first so that a repeated setup does not add a second set of buttons.
            otcGMUItems.Children.Clear();
            foreach (var gmuDetails in _tagItemViewModel.CurrentTagDetails.OTCGMUList)
            {
                // The button text doubles as the key that RemoveGMUFromList uses to find the
                // button again; the unit's view model travels in BindingContext.
                var unitButton = new Button { Text = gmuDetails.GMU.UnitVariantCode, BindingContext = gmuDetails };
                unitButton.Clicked += AddGMUToList;
                otcGMUItems.Children.Add(unitButton);
            }
        }

        void AddGMUToList(object sender, EventArgs e)
        {
            var gmuDetails = (sender as BindableObject).BindingContext as GMUDetailsViewModel;

            _tagItemViewModel.CurrentTagDetails.AddGMUToList(gmuDetails);
            (sender as Button).IsVisible = false;
            // The unit list has grown, so the grid height is recomputed; for example, going from 3
            // to 4 units raises it from 170 to 340.
            CalculateGMUSectionHeight();
        }

        void SetCustomerIdentificationTemplate(CustomerIdentificationViewModel customerIdentification)
        {
            // Chooses the control template by whether the customer is a parent and fetches it from
            // the application-wide resources.
            string resourceKey = customerIdentification.IsParent ? "CustomerIdentificationParentTemplate" : "CustomerIdentificationDependentTemplate";
            var controlTemplate = (ControlTemplate)Application.Current.Resources[resourceKey];
            CustomerIdentification.ControlTemplate = controlTemplate;
        }

        private void SubSpeciesCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            
            try
            {
                CheckBox checkbox = (CheckBox)sender;
                
                
                // While the flag is up, a re-entered call skips the selection loop. The finally
                // block lowers the flag even when a cast throws.
                if (isUpdatingControl == false)
                {
                    isUpdatingControl = true;
                    
                   
                    SubSpeciesDetailsViewModel subspecies = (SubSpeciesDetailsViewModel)checkbox.BindingContext;
                    
                    foreach (var ssd in (ObservableCollection<SubSpeciesDetailsViewModel>)SubSpeciesView.ItemsSource)
                    {
                        // Selects exactly the items whose subspecies Id matches the tapped one and
                        // clears every other item.
                        ssd.IsSelected = (subspecies.SubSpecies.Id.Equals(ssd.SubSpecies.Id));      
                    }

                    MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
                }
            }
            finally
            {
                isUpdatingControl = false;
            }
        }

        void UnitHowManyDaysStepper_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            
            try
            {
                var stepper = (Stepper)sender;

                if(isUpdatingControl == false && stepper != null)
                {
                    isUpdatingControl = true;
                    var gmu = (GMUDetailsViewModel)stepper.BindingContext;
                    if(gmu != null)
                    {
                        // Convert.ToInt32 rounds a double to the nearest integer, with halves
                        // going to even: 2.5 becomes 2 and 3.5 becomes 4.
                        gmu.DaysHunted = Convert.ToInt32(e.NewValue);
                    }                                       
                }
            }
            finally
            {
                isUpdatingControl = false;
            }
        }

        /// <summary>
        /// Same single-selection pattern as the subspecies checkbox handler, applied to species
        /// classes.
        /// </summary>
        void SpeciesClassCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
           
            try
            {
                var checkBox = (CheckBox)sender;
                
                if(isUpdatingControl == false)
                {
                    isUpdatingControl = true;
                    
                    SpeciesClassDetailViewModel speciesClass = (SpeciesClassDetailViewModel)(checkBox).BindingContext;
                    foreach (var scd in (ObservableCollection<SpeciesClassDetailViewModel>)SpeciesClassView.ItemsSource)
                    {
                        scd.IsSelected = (speciesClass.SpeciesClass.Id.Equals(scd.SpeciesClass.Id));
                    }

                    MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
                }
              
            }
            finally
            {
                isUpdatingControl = false;
            }
        }

        private async void ToolbarHelp_Clicked(object sender, EventArgs e)
        {
            await App.GoToAsync($"{nameof(Views.HelpPage)}?{nameof(NavigationMenu.HelpPage)}", false);
        }

        private void ShowUnitsButton_Clicked(object sender, EventArgs e)
        {
            // Flips visibility and relabels the button, so the text names the action the next tap
            // performs.
            showUnits = !showUnits;
            OTCUnits.IsVisible = showUnits;

            UpdateShowHideButton();
        }

        void UpdateShowHideButton()
        {
            ShowUnitsButton.Text = showUnits ? AppResources.HideUnits : AppResources.ShowUnits;
        }


        void RemoveUnit_Clicked(object sender, EventArgs e)
        {
            var gmuDetails = (sender as BindableObject).BindingContext as GMUDetailsViewModel;

            RemoveGMUFromList(gmuDetails);
        }

        /// <summary>
        /// Reverses AddGMUToList: it drops the unit from the hunted list and shows the first OTC
        /// button whose text equals the unit's variant code.
        /// </summary>
        void RemoveGMUFromList(GMUDetailsViewModel gmuDetails)
        {
            _tagItemViewModel.CurrentTagDetails.RemoveGMUFromList(gmuDetails);
            (otcGMUItems.Children.FirstOrDefault(o => ((o as Button).Text == gmuDetails.GMU.UnitVariantCode)) as Button).IsVisible = true;
            CalculateGMUSectionHeight();
            UpdateShowHideButton();
        }

       

        /// <summary>
        /// Radio-group variant of the subspecies selection; it runs without the isUpdatingControl
        /// guard.
        /// </summary>
        private void SubSpeciesGroup_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SubSpeciesDetailsViewModel subSpecies = (sender as BindableObject).BindingContext as SubSpeciesDetailsViewModel;

            foreach(var ssd in (ObservableCollection<SubSpeciesDetailsViewModel>)SubSpeciesView.ItemsSource)
            {
                ssd.IsSelected = (subSpecies.SubSpecies.Id.Equals(ssd.SubSpecies.Id));
            }
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
        }

        private void ArcheryWeaponGroupGroup_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            ArcheryWeaponViewModel archeryWeapon = (sender as BindableObject).BindingContext as ArcheryWeaponViewModel;

            foreach (var aw in (ObservableCollection<ArcheryWeaponViewModel>)ArcheryWeaponView.ItemsSource)
            {
                // Items are matched by the Id of their archery weapon code.
                aw.IsSelected = (archeryWeapon.OTCArcheryWeaponCode.Id.Equals(aw.OTCArcheryWeaponCode.Id));
            }
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
        }

        void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SpeciesClassDetailViewModel speciesClassDetailViewModel = (sender as BindableObject).BindingContext as SpeciesClassDetailViewModel;
            var scdvmList = (ObservableCollection<SpeciesClassDetailViewModel>)SpeciesClassView.ItemsSource;
          

            // Reset before the loop, so IsAntlered stays false unless a selected class is
            // antlered; if several items match, the last one decides.
            _tagItemViewModel.CurrentTagDetails.IsAntlered = false;
            foreach (var scd in scdvmList)
            {
                scd.IsSelected = (speciesClassDetailViewModel.SpeciesClass.Id.Equals(scd.SpeciesClass.Id));

                if (scd.IsSelected)
                {
                    _tagItemViewModel.CurrentTagDetails.IsAntlered = scd.SpeciesClass.IsAntlered;
                }
            }
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
        }

        private void KillUnitGroupRadioButton_CheckedChangedAsync(object sender, CheckedChangedEventArgs e)
        {
            var gmuDetailsViewModel = (sender as BindableObject).BindingContext as GMUDetailsViewModel;

            // The kill-unit choice is handed to the view model as the unit's GMUDetailsViewModel,
            // with nothing else changed here.
            _tagItemViewModel.UpdateKillUnit(gmuDetailsViewModel);
        }

        private void DidShoot_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {

            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
        }

        private void DidHuntYes_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The view model recomputes the hunted answer before validation is requested.
            _tagItemViewModel.UpdateDidHunt();

            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
        }

        private void RightAntlerBroken_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender != null)
            {
                MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
            }
        }

        private void DidObserveTurkeyYes_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Stores the button's display text and its raw Value side by side.
            _tagItemViewModel.CurrentTagDetails.DidObserveTurkeyRadioReadable = $"{(sender as RadioButton).Content}";
            _tagItemViewModel.CurrentTagDetails.DidObserveTurkeyRadio = $"{(sender as RadioButton).Value}";
            // True whenever the checked button carries a non-empty Value, so it records that an
            // answer exists rather than which one.
            _tagItemViewModel.CurrentTagDetails.DidObserveTurkey = !string.IsNullOrEmpty(_tagItemViewModel.CurrentTagDetails.DidObserveTurkeyRadio);
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");

        }

        private void DidTurkeyHaveBeard_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            _tagItemViewModel.CurrentTagDetails.TurkeyDidHaveBeardRadioReadable = $"{(sender as RadioButton).Content}";
            _tagItemViewModel.CurrentTagDetails.TurkeyDidHaveBeardRadio = $"{(sender as RadioButton).Value}";
            // True only when the raw value equals RADIO_VALUE_ONE.
            _tagItemViewModel.CurrentTagDetails.TurkeyDidHaveBeard = (_tagItemViewModel.CurrentTagDetails.TurkeyDidHaveBeardRadio == MagicValues.RADIO_VALUE_ONE);

            if (!(_tagItemViewModel.CurrentTagDetails.TurkeyDidHaveBeard))
            {
                // A "no beard" answer zeroes the length, so an earlier entry does not stay in the
                // details.
                _tagItemViewModel.CurrentTagDetails.TurkeyBeardInches = 0;
            }
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
        }

        /// <summary>
        /// Only requests validation; the length value itself reaches the model some other way than
        /// through this handler.
        /// </summary>
        private void TurkeyBeardLength_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateQuestionnaire");
        }

        private void RightAntlerBrokenRadioNo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged fires when IsChecked changes in either direction, and e.Value is not
            // tested, so this runs on both check and uncheck.
            if (sender != null)
            {
                _tagItemViewModel.CurrentTagDetails.HandleRightAnswerNo();
                // The opposite button's Value is emptied after the model has been updated.
                RightAntlerBrokenRadioYes.Value = string.Empty;
            }
        }

        private void RightAntlerBrokenRadioYes_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender != null)
            {
                // Mirror of the "No" handler: it updates the model for "yes" and empties the "No"
                // button's Value.
                _tagItemViewModel.CurrentTagDetails.HandleRightAnswerYes();
                RightAntlerBrokenRadioNo.Value = string.Empty;
            }
        }

        private void LeftAntlerBrokenRadioNo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender != null)
            {
                // Left-antler counterpart of the right-antler handlers; it is also reached through
                // DefaultLeftAntlerBroken.
                _tagItemViewModel.CurrentTagDetails.HandleLeftAntlerAnswerNo();
                LeftAntlerBrokenRadioYes.Value = string.Empty;
            }
        }

        private void LeftAntlerBrokenRadioYes_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender != null)
            {
                // Updates the model for a left "yes" and empties the "No" button's Value.
                _tagItemViewModel.CurrentTagDetails.HandleLeftAntlerAnswerYes();
                LeftAntlerBrokenRadioNo.Value = string.Empty;
            }
        }
    }
}
