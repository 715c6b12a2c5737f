using Xamarin.Forms;

using GARLEREX.HuntTag.Resources;

namespace GARLEREX.HuntTag
{
    public partial class App : Application
    {
        private sealed partial class CardTemplateFactory
        {
            /// <summary>
            /// Builds the dependent card as a frame over one vertical stack, with the hunt details
            /// in a nested stack; the frame is returned unattached.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Each style lookup throws if the key is missing from the application resources,
                // so the template fails on first load.
                var frame = new Frame
                {
                    Style = (Style)Application.Current.Resources["CustomerIdentificationDependentCardFrame"],
                };

                var content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                // The content's context becomes the templated parent itself, so "FullName" below
                // resolves against that parent with no explicit source.
                content.SetBinding(BindableObject.BindingContextProperty,
                    new Binding(".", source: RelativeBindingSource.TemplatedParent));

                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    FontAttributes = FontAttributes.Bold,
                };
                // AppResources.DependentLabel is used as a format string, so it needs a {0}
                // placeholder for the name to appear.
                nameLabel.SetBinding(Label.TextProperty,
                    new Binding("FullName", stringFormat: AppResources.DependentLabel));
                content.Children.Add(nameLabel);

                var addressLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                addressLabel.SetBinding(Label.TextProperty,
                    new Binding("FullAddress", source: RelativeBindingSource.TemplatedParent));
                content.Children.Add(addressLabel);

                var customerIdLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                customerIdLabel.SetBinding(Label.TextProperty,
                    new Binding("CustomerIdFormatted", source: RelativeBindingSource.TemplatedParent));
                content.Children.Add(customerIdLabel);

                var huntLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                };

                var huntDescriptionLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                // TwoWay has no effect in practice here, since a label never writes its text back
                // to the source.
                huntDescriptionLabel.SetBinding(Label.TextProperty,
                    new Binding("HuntDescription", BindingMode.TwoWay, source: RelativeBindingSource.TemplatedParent));
                huntLayout.Children.Add(huntDescriptionLabel);

                var permitNumberLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["CustomerIdentificationDependentLabel"],
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                permitNumberLabel.SetBinding(Label.TextProperty,
                    new Binding("PermitNumber", BindingMode.TwoWay, source: RelativeBindingSource.TemplatedParent));
                huntLayout.Children.Add(permitNumberLabel);

                var unitsLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                unitsLabel.SetBinding(Label.TextProperty,
                    new Binding("GMUS", BindingMode.TwoWay, source: RelativeBindingSource.TemplatedParent));
                // The units label shows only when the templated parent's IsDrawHunt is true; its
                // text is bound regardless.
                unitsLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsDrawHunt", source: RelativeBindingSource.TemplatedParent));
                // The style is set after the bindings here, and a style setter does not override a
                // locally set binding.
                unitsLabel.Style = (Style)Application.Current.Resources["CustomerIdentificationDependentLabel"];
                huntLayout.Children.Add(unitsLabel);

                content.Children.Add(huntLayout);
                frame.Content = content;

                return frame;
            }
        }
    }
}
