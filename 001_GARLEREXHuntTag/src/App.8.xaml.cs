using GARLEREX.HuntTag.ViewModels;
using Xamarin.Forms;

namespace GARLEREX.HuntTag
{
    public partial class App : Application
    {
        private sealed partial class TemplateBuilder
        {
            /// <summary>
            /// Returns the name paired with a success flag; a null view model yields default, i.e.
            /// (null, false), so the binding can tell "no source" apart from an empty name.
            /// </summary>
            private static (string, bool) SelectFullName(CustomerIdentificationViewModel viewModel)
            {
                if (viewModel != null)
                {
                    return (viewModel.FullName, true);
                }

                // default here is (null, false), never a found value.
                return default;
            }

            /// <summary>
            /// Hands the view model itself back as the binding source, unchanged.
            /// </summary>
            private static object ToObjectForName(CustomerIdentificationViewModel viewModel) => viewModel;

            private static (string, bool) SelectFullAddress(CustomerIdentificationViewModel viewModel)
            {
                if (viewModel != null)
                {
                    return (viewModel.FullAddress, true);
                }

                return default;
            }

            private static object ToObjectForAddress(CustomerIdentificationViewModel viewModel) => viewModel;

            private static (int, bool) SelectCustomerId(CustomerIdentificationViewModel viewModel)
            {
                if (viewModel != null)
                {
                    return (viewModel.CustomerId, true);
                }

                // For the id, default is (0, false); check the flag, since 0 alone does not mean
                // missing.
                return default;
            }

            private static object ToObjectForId(CustomerIdentificationViewModel viewModel) => viewModel;
        }
    }
}
