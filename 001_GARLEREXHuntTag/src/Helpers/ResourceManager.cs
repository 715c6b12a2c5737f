/*
 * Gives lazily cached access to the two customer card frame styles stored in the application's
 * resource dictionary.
 */
using Xamarin.Forms;

namespace GARLEREX.HuntTag.Helpers
{
    public class ResourceManager
    {
        private static Xamarin.Forms.Style _parentCustomerStyle;
        private static Xamarin.Forms.Style _dependentCustomerStyle;
        public static Xamarin.Forms.Style ParentCustomerStyle
        {
            get
            {
                // The first read fetches and caches the style, and later reads return the cached
                // object. A style replaced in the resources after that is not picked up. The cast
                // fails if the entry is not a Style.
                if (_parentCustomerStyle == null)
                {
                    _parentCustomerStyle = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationParentCardFrame"];
                }
                return _parentCustomerStyle;
            }
        }
        public static Xamarin.Forms.Style DependentCustomerStyle
        {
            get
            {
                if (_dependentCustomerStyle == null)
                {
                    _dependentCustomerStyle = (Xamarin.Forms.Style)Application.Current.Resources["CustomerIdentificationDependentCardFrame"];
                }
                return _dependentCustomerStyle;
            }
        }
    }
}
