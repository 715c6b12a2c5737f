// Stands in for Xamarin.CommunityToolkit's ValueConverterExtension: lets a converter be used as a XAML markup extension.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Extensions.Internals
{
    public abstract class ValueConverterExtension : BindableObject, IMarkupExtension<IValueConverter>
    {
        IValueConverter IMarkupExtension<IValueConverter>.ProvideValue(IServiceProvider serviceProvider)
        {
            return (IValueConverter)this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return (IValueConverter)this;
        }
    }
}
