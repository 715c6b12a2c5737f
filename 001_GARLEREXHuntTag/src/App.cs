using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag
{
    public partial class App : Application
    {
        /// <summary>
        /// Static and mutable: one value is shared app-wide and starts true, so requests run until
        /// code sets it false.
        /// </summary>
        public static bool APIRequestsAreAllowed = true;

        public static bool AppLoginAllowed = true;

        /// <summary>
        /// Static auto-properties start false and keep their value until the process ends.
        /// </summary>
        public static bool ConnectedToCustomerAccount { get; set; } = false;

        public static bool LicenseResetRequired { get; set; } = false;

        public static string RefreshMessage = "Click on Close to refresh the previous page";

        public static bool LoggedInSuccessfully { get; set; } = false;

    }
}
