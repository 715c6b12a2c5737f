using Xamarin.Forms;
using Xamarin.Forms.Internals;
using GARLEREX.HuntTag.Resources;
using GARLEREX.HuntTag.ViewModels;

namespace GARLEREX.HuntTag
{
	public partial class App : global::Xamarin.Forms.Application
	{
		private sealed partial class CustomerCardTemplate
		{
			/// <summary>
			/// Builds a new visual tree on each call, so every card gets its own controls.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var frame = new Frame
				{
					Style = FindStyle("CustomerIdentificationParentCardFrame"),
					Padding = new Thickness(5.0, 5.0, 5.0, 5.0)
				};

				var cardLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.StartAndExpand
				};

				var fullNameLabel = new Label
				{
					StyleId = "FullName",
					Style = FindStyle("CustomerIdentificationParentLabel"),
					LineBreakMode = LineBreakMode.TailTruncation,
					FontAttributes = FontAttributes.Bold
				};
				// AppResources.ParentLabel is used as a format string, so it needs a {0}
				// placeholder for the name.
				fullNameLabel.SetBinding(Label.TextProperty, new Binding(nameof(CustomerIdentificationViewModel.FullName), stringFormat: AppResources.ParentLabel));

				// The name scope is attached to the frame so "FullName" can be looked up from the
				// returned root; registering the same name twice in one scope throws.
				var nameScope = new NameScope();
				NameScope.SetNameScope(frame, nameScope);
				((INameScope)nameScope).RegisterName("FullName", fullNameLabel);

				cardLayout.Children.Add(fullNameLabel);

				var addressLabel = new Label
				{
					Style = FindStyle("CustomerIdentificationParentLabel"),
					LineBreakMode = LineBreakMode.TailTruncation
				};
				addressLabel.SetBinding(Label.TextProperty, new Binding(nameof(CustomerIdentificationViewModel.FullAddress)));
				cardLayout.Children.Add(addressLabel);

				var customerIdLabel = new Label
				{
					LineBreakMode = LineBreakMode.TailTruncation
				};
				customerIdLabel.SetBinding(Label.TextProperty, new Binding(nameof(CustomerIdentificationViewModel.CustomerId), stringFormat: AppResources.CustomerLabel));
				customerIdLabel.Style = FindStyle("CustomerIdentificationParentLabel");
				cardLayout.Children.Add(customerIdLabel);

				var huntLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};

				var huntDescriptionLabel = new Label();
				// TemplateBinding resolves against the control this template is applied to, not
				// the BindingContext, so the hunt fields must be properties of that templated
				// parent.
				huntDescriptionLabel.SetBinding(Label.TextProperty, new TemplateBinding("HuntDescription", BindingMode.OneWay));
				huntDescriptionLabel.Style = FindStyle("CustomerIdentificationParentLabel");
				huntDescriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
				huntLayout.Children.Add(huntDescriptionLabel);

				var permitNumberLabel = new Label();
				permitNumberLabel.SetBinding(Label.TextProperty, new TemplateBinding("PermitNumber", BindingMode.OneWay));
				permitNumberLabel.Style = FindStyle("CustomerIdentificationParentLabel");
				permitNumberLabel.LineBreakMode = LineBreakMode.TailTruncation;
				huntLayout.Children.Add(permitNumberLabel);

				var unitsLabel = new Label();
				unitsLabel.SetBinding(Label.TextProperty, new TemplateBinding("GMUS", BindingMode.OneWay));
				// IsVisible comes from the templated parent's IsDrawHunt, so the units label shows
				// only for draw hunts; a missing property leaves the label at the binding default.
				unitsLabel.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("IsDrawHunt"));
				unitsLabel.LineBreakMode = LineBreakMode.TailTruncation;
				unitsLabel.Style = FindStyle("CustomerIdentificationParentLabel");
				huntLayout.Children.Add(unitsLabel);

				cardLayout.Children.Add(huntLayout);
				frame.Content = cardLayout;
				return frame;
			}

			private static Style FindStyle(string key)
			{
				// The cast throws if the key maps to a non-Style resource, and the indexer throws
				// KeyNotFoundException when the key is absent, so every key used here must exist
				// in Application resources.
				return (Style)global::Xamarin.Forms.Application.Current.Resources[key];
			}
		}
	}
}
