namespace GARLEREX.HuntTag.Views
{
    using GARLEREX.HuntTag.Services;
    using GARLEREX.HuntTag.ViewModels;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.CommunityToolkit.UI.Views.Options;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Action), nameof(Action))]
    public partial class TagsPage : ContentPage
    {
    }
}
