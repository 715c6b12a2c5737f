/*
 * Code-behind for a transportation form page that takes a tag id and a tagging mode from
 * navigation query values, loads the view model with them and binds it. The tag id must be set
 * before the tagging mode, because setting the mode starts the load. Radio button and editor
 * changes write choices into the view model and send a "ValidateTransportation" message.
 */
using GARLEREX.HuntTag.Controls;
using GARLEREX.HuntTag.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.Library.Helpers;

namespace GARLEREX.HuntTag.Views
{
    [QueryProperty("SelectedTagId", "SelectedTagId")]
    [QueryProperty("TaggingMode", "TaggingMode")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransportationForm : ContentPage
    {
        private TransportationFormViewModel _transportationFormViewModel;
        private const int GMURowHeight = 150;
        private bool _taggingMode = false;
        private string _selectedTagId;

        public TransportationForm()
        {
            InitializeComponent();
            _transportationFormViewModel = new TransportationFormViewModel();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.LockAPISyncing();
        }

        public string TaggingMode
        {
            set
            {
                // Input that does not parse, such as "yes" or null, leaves the mode false; "True"
                // gives true.
                bool.TryParse(value, out this._taggingMode);
                // Blocks until setup finishes, so the binding below sees loaded data; a null tag
                // id is passed through if none was set first.
                AsyncHelpers.RunSync(async () => await _transportationFormViewModel.SetupTransportationInformation(_taggingMode, _selectedTagId));
                this.BindingContext = _transportationFormViewModel;
                this._transportationFormViewModel.SetCustomerIdentificationTemplate(this.CustomerIdentification, this._transportationFormViewModel.TagCustomerIdentification);
            }
        }

        public string SelectedTagId
        {
            set
            {
                _selectedTagId = value;
            }
        }
        /// <summary>
        /// Picks the parent or dependent template by IsParent and reads it from the application
        /// resources.
        /// </summary>
        void SetCustomerIdentificationTemplate(CustomerIdentificationViewModel customerIdentification)
        {
            var templateKey = customerIdentification.IsParent ? "CustomerIdentificationParentTemplate" : "CustomerIdentificationDependentTemplate";
            var controlTemplate = (ControlTemplate)Application.Current.Resources[templateKey];
            this.CustomerIdentification.ControlTemplate = controlTemplate;
        }

        private async void ToolbarHelp_Clicked(object sender, EventArgs e)
        {
            await App.GoToAsync($"HelpPage?HelpPage", false);
        }

        private async void ToShip_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Unchecking also raises this event, so the alert shows only for the button that
            // becomes checked.
            if ((sender as RadioButton).IsChecked)
                await App.ShowAlert(AppResources.Alert, AppResources.ToShipMessage);
        }

        private void ToTransport_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var rb = sender as RadioButton;
            // A button with no Value counts as RADIO_VALUE_ONE.
            var value = rb.Value?.ToString() ?? MagicValues.RADIO_VALUE_ONE;
            if (rb.IsChecked)
            {
                // The two group checks are independent, so a button's group decides which view
                // model property it fills.
                if (rb.GroupName == ToTransport1.GroupName)
                    this._transportationFormViewModel.ToTransport = value;
                if (rb.GroupName == ToTransport2.GroupName)
                    this._transportationFormViewModel.ToTransport2 = value;

                MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateTransportation");
            }
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Sent on every text change, so validation reruns per keystroke.
            MessagingCenter.Send<ICustomerApi>(App.CustomerApi, "ValidateTransportation");
        }
    }
}
