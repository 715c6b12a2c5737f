/*
 * Sets the page title to the localized Help resource string.
 */
namespace GARLEREX.HuntTag.ViewModels
{
    public class HelpViewModel : CustomerBaseViewModel
    {
        public HelpViewModel()
        {
            Title = Resources.AppResources.Help;
        }
    }
}
