using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

using GARLEREX.Library;

using GARLEREX.HuntTag.Utilities;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.Library.Extensions;

namespace GARLEREX.HuntTag
{
    public partial class App : Application
    {
        /// <summary>
        /// Card layout for a customer identification, bound to its full name, full address and customer id.
        /// </summary>
        private sealed class CustomerCardTemplate : DataTemplate
        {
            public CustomerCardTemplate() : base(CreateContent)
            {
            }

            /// <summary>
            /// Called once per cell the list realizes, so each cell gets its own labels; sharing
            /// label instances across cells would detach them from earlier cells.
            /// </summary>
            private static object CreateContent()
            {
                var fullNameLabel = new Label();
                // Bindings use nameof so renaming a view-model property breaks the build instead
                // of leaving an empty label.
                fullNameLabel.SetBinding(Label.TextProperty, nameof(CustomerIdentificationViewModel.FullName));

                var fullAddressLabel = new Label();
                fullAddressLabel.SetBinding(Label.TextProperty, nameof(CustomerIdentificationViewModel.FullAddress));

                var customerIdLabel = new Label();
                customerIdLabel.SetBinding(Label.TextProperty, nameof(CustomerIdentificationViewModel.CustomerId));

                // Child order sets display order: name, address, then customer id.
                var card = new StackLayout();
                card.Children.Add(fullNameLabel);
                card.Children.Add(fullAddressLabel);
                card.Children.Add(customerIdLabel);

                // Wrapped in a ViewCell because ListView templates must produce a Cell, not a bare
                // View.
                return new ViewCell { View = card };
            }
        }
    }
}
