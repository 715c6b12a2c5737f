/*
 * Code-behind for a Xamarin.Forms page whose paired XAML is compiled at build time.
 */
namespace GARLEREX.HuntTag.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemplateContentPage : ContentPage
    {
        public TemplateContentPage()
        {
            // Builds the page's content from its XAML; until this runs the page is empty.
            InitializeComponent();
        }
    }
}
