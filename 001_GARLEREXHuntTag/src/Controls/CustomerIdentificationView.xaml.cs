/*
 * Reusable ContentView that shows one customer's identification details from compiled XAML built
 * by InitializeComponent. Each field is a static BindableProperty with a CLR wrapper that only
 * calls GetValue or SetValue, so values live in the Xamarin.Forms property system and not in
 * private fields. Every property defaults to two-way binding, so a binding that does not set its
 * own mode also writes changes made in the view back to its source.
 */
namespace GARLEREX.HuntTag.Controls
{
    using System.Collections.ObjectModel;
    using GARLEREX.HuntTag.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerIdentificationView : ContentView
    {
        /// <summary>
        /// Registered with nameof so that the name matches the CLR wrapper below. The default
        /// collection is created only once, when this static field is initialized, so every view
        /// that never sets CustomersView returns that same shared instance.
        /// </summary>
        public static readonly BindableProperty CustomersViewProperty = BindableProperty.Create(
            nameof(CustomersView),
            typeof(ObservableCollection<Customer>),
            typeof(CustomerIdentificationView),
            new ObservableCollection<Customer>(),
            BindingMode.TwoWay);

        /// <summary>
        /// String properties default to string.Empty and not null, so their getters return an empty
        /// string until a value is set.
        /// </summary>
        public static readonly BindableProperty CustomerIdFormattedProperty = BindableProperty.Create(
            nameof(CustomerIdFormatted),
            typeof(string),
            typeof(CustomerIdentificationView),
            string.Empty,
            BindingMode.TwoWay);

        public static readonly BindableProperty FullNameProperty = BindableProperty.Create(
            nameof(FullName),
            typeof(string),
            typeof(CustomerIdentificationView),
            string.Empty,
            BindingMode.TwoWay);

        public static readonly BindableProperty FullAddressProperty = BindableProperty.Create(
            nameof(FullAddress),
            typeof(string),
            typeof(CustomerIdentificationView),
            string.Empty,
            BindingMode.TwoWay);

        public static readonly BindableProperty PermitNumberProperty = BindableProperty.Create(
            nameof(PermitNumber),
            typeof(string),
            typeof(CustomerIdentificationView),
            string.Empty,
            BindingMode.TwoWay);

        public static readonly BindableProperty GMUSProperty = BindableProperty.Create(
            nameof(GMUS),
            typeof(string),
            typeof(CustomerIdentificationView),
            string.Empty,
            BindingMode.TwoWay);

        /// <summary>
        /// Boolean properties start as false until a binding or setter supplies a value.
        /// </summary>
        public static readonly BindableProperty IsDrawHuntProperty = BindableProperty.Create(
            nameof(IsDrawHunt),
            typeof(bool),
            typeof(CustomerIdentificationView),
            false,
            BindingMode.TwoWay);

        public static readonly BindableProperty HuntDescriptionProperty = BindableProperty.Create(
            nameof(HuntDescription),
            typeof(string),
            typeof(CustomerIdentificationView),
            string.Empty,
            BindingMode.TwoWay);

        /// <summary>
        /// The default of 0 is boxed as an int to match typeof(int), which the getter below
        /// unboxes.
        /// </summary>
        public static readonly BindableProperty CustomerIdProperty = BindableProperty.Create(
            nameof(CustomerId),
            typeof(int),
            typeof(CustomerIdentificationView),
            0,
            BindingMode.TwoWay);

        public static readonly BindableProperty IsQuestionnaireModeProperty = BindableProperty.Create(
            nameof(IsQuestionnaireMode),
            typeof(bool),
            typeof(CustomerIdentificationView),
            false,
            BindingMode.TwoWay);

        /// <summary>
        /// The XAML is compiled at build time because of the XamlCompilation attribute on the
        /// class.
        /// </summary>
        public CustomerIdentificationView()
        {
            // Builds the XAML content, and it must run before any named child element is used.
            this.InitializeComponent();
        }

        /// <summary>
        /// Setting this replaces the whole collection. Adding or removing items in the current
        /// ObservableCollection raises that collection's own change events and not a change of this
        /// property.
        /// </summary>
        public ObservableCollection<Customer> CustomersView
        {
            get => (ObservableCollection<Customer>)this.GetValue(CustomersViewProperty);
            set => this.SetValue(CustomersViewProperty, value);
        }

        /// <summary>
        /// The getter unboxes straight to int; the property always holds a value because it
        /// defaults to 0.
        /// </summary>
        public int CustomerId
        {
            get => (int)this.GetValue(CustomerIdProperty);
            set => this.SetValue(CustomerIdProperty, value);
        }

        public bool IsQuestionnaireMode
        {
            get => (bool)this.GetValue(IsQuestionnaireModeProperty);
            set => this.SetValue(IsQuestionnaireModeProperty, value);
        }

        public string CustomerIdFormatted
        {
            get => (string)this.GetValue(CustomerIdFormattedProperty);
            set => this.SetValue(CustomerIdFormattedProperty, value);
        }

        public string FullName
        {
            get => (string)this.GetValue(FullNameProperty);
            set => this.SetValue(FullNameProperty, value);
        }

        public string FullAddress
        {
            get => (string)this.GetValue(FullAddressProperty);
            set => this.SetValue(FullAddressProperty, value);
        }

        public string PermitNumber
        {
            get => (string)this.GetValue(PermitNumberProperty);
            set => this.SetValue(PermitNumberProperty, value);
        }

        public string GMUS
        {
            get => (string)this.GetValue(GMUSProperty);
            set => this.SetValue(GMUSProperty, value);
        }

        public bool IsDrawHunt
        {
            get => (bool)this.GetValue(IsDrawHuntProperty);
            set => this.SetValue(IsDrawHuntProperty, value);
        }

        public string HuntDescription
        {
            get => (string)this.GetValue(HuntDescriptionProperty);
            set => this.SetValue(HuntDescriptionProperty, value);
        }
    }
}
