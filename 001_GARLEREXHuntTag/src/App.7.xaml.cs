using GARLEREX.HuntTag.Resources;
using Xamarin.Forms;

namespace GARLEREX.HuntTag
{
    public partial class App
    {
        private sealed partial class TemplateBuilder
        {
            #region Internal Methods

            /// <summary>
            /// Builds a fresh view tree on every call, so no view is shared between items; the
            /// styles below are looked up anew each time.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Needs Application.Current set, and each style key must exist there, or the
                // indexer throws KeyNotFoundException.
                ResourceDictionary resources = Application.Current.Resources;

                Frame frame = new Frame
                {
                    Style = (Style)resources["CustomerIdentificationDependentCardFrame"],
                    Padding = new Thickness(5, 5, 5, 5)
                };
                // Holds the name, address and customer number, then the hunt details stack, so the
                // hunt details always sit below the customer lines.
                StackLayout rss = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                Label fullName = new Label
                {
                    Style = (Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold
                };
                // AppResources.DependentLabel is a format string, so it needs a {0} placeholder
                // for the name to show.
                fullName.SetBinding(Label.TextProperty, new Binding("FullName", stringFormat: AppResources.DependentLabel));
                Label fullAddress = new Label
                {
                    Style = (Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                fullAddress.SetBinding(Label.TextProperty, "FullAddress");
                Label customerId = new Label
                {
                    Style = (Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                // AppResources.CustomerLabel likewise needs a {0} placeholder for the customer
                // number.
                customerId.SetBinding(Label.TextProperty, new Binding("CustomerId", stringFormat: AppResources.CustomerLabel));

                customerId.LineBreakMode = LineBreakMode.WordWrap;

                rss.Children.Add(fullName);
                rss.Children.Add(fullAddress);
                rss.Children.Add(customerId);

                StackLayout right = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical
                };

                Label description = new Label
                {
                    Style = (Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                // These TemplateBindings resolve against the templated parent, not against the
                // BindingContext used by the customer labels.
                description.SetBinding(Label.TextProperty, new TemplateBinding("HuntDescription", BindingMode.TwoWay));
                right.Children.Add(description);

                Label hunt = new Label
                {
                    Style = (Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                hunt.SetBinding(Label.TextProperty, new TemplateBinding("PermitNumber", BindingMode.TwoWay));
                right.Children.Add(hunt);

                Label gmus = new Label
                {
                    Style = (Style)resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                gmus.SetBinding(Label.TextProperty, new TemplateBinding("GMUS", BindingMode.TwoWay));
                gmus.LineBreakMode = LineBreakMode.WordWrap;

                // When IsDrawHunt is false the label is hidden and takes no space in the stack.
                gmus.SetBinding(Label.IsVisibleProperty, new TemplateBinding("IsDrawHunt"));

                right.Children.Add(gmus);

                // Nested last so the hunt details follow the customer lines vertically.
                rss.Children.Add(right);

                frame.Content = rss;

                return frame;
            }

            #endregion
        }
    }
}
