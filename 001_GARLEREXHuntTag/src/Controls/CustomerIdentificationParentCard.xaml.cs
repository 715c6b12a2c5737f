

/*
 * A Grid whose layout comes from compiled XAML, loaded when it is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GARLEREX.HuntTag.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerIdentificationParentCard : Xamarin.Forms.Grid
    {
        public CustomerIdentificationParentCard()
        {
            // Builds the child views declared in the XAML.
            InitializeComponent();
        }
    }
}
