// Stands in for Xamarin.CommunityToolkit's TabView and TabViewItem: a row of tab buttons above the selected tab's content.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Only Top is defined here; the toolkit's TabStripPlacement also has Bottom.
    /// </summary>
    public enum TabStripPlacement
    {
        Top
    }

    [ContentProperty(nameof(Content))]
    public class TabViewItem : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem));
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    /// <summary>
    /// Shows one button per item (its Text) and, below the buttons, the Content of the
    /// selected item; tapping a button selects its item. The first item is selected at the start.
    /// </summary>
    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        private readonly StackLayout _strip = new StackLayout { Orientation = StackOrientation.Horizontal };
        private readonly ContentView _body = new ContentView();
        private int _selectedIndex;
        private TabStripPlacement _tabStripPlacement;

        public TabView()
        {
            TabItems.CollectionChanged += OnTabItemsChanged;
            Content = new StackLayout { Children = { _strip, _body } };
        }

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();

        /// <summary>
        /// The value is kept but never read by the layout, so the strip always sits above the
        /// content, unlike the toolkit's TabView, which places the strip by this setting.
        /// </summary>
        public TabStripPlacement TabStripPlacement
        {
            get => _tabStripPlacement;
            set => _tabStripPlacement = value;
        }

        private void OnTabItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (TabViewItem item in e.OldItems ?? new TabViewItem[0])
            {
                item.PropertyChanged -= OnTabItemPropertyChanged;
            }
            foreach (TabViewItem item in e.NewItems ?? new TabViewItem[0])
            {
                item.PropertyChanged += OnTabItemPropertyChanged;
            }
            Refresh();
        }

        private void OnTabItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }

        private void Select(int index)
        {
            _selectedIndex = index;
            Refresh();
        }

        private void Refresh()
        {
            if (_selectedIndex >= TabItems.Count)
            {
                _selectedIndex = 0;
            }

            _strip.Children.Clear();
            for (var i = 0; i < TabItems.Count; i++)
            {
                var index = i;
                var button = new Button { Text = TabItems[i].Text };
                button.Clicked += (sender, e) => Select(index);
                _strip.Children.Add(button);
            }

            _body.Content = TabItems.Count > 0 ? TabItems[_selectedIndex].Content : null;
        }
    }
}
