using GARLEREX.HuntTag.Apis;
using GARLEREX.HuntTag.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Views
{
    [QueryProperty("Action", "Action")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagsPage : ContentPage
    {
        public TagsViewModel TagsViewModel { get; }

        private static bool _resetCustomerIdentification;

        /// <summary>
        /// Subscribes through the service locator, so it must run only after
        /// ServiceProviderLocator.ServiceProvider is set and ICustomerApi is registered; repeated
        /// calls add duplicate handlers.
        /// </summary>
        public static void RegisterPostInit() => ServiceProviderLocator.ServiceProvider.GetService<ICustomerApi>().CustomerChanged += (app, reset) =>
            Device.BeginInvokeOnMainThread(() =>
            {
                // Written on the main thread, and static so the flag persists across page
                // instances; the event's reset argument is ignored.
                _resetCustomerIdentification = true;
            });
    }
}
