// Stand-in for Xamarin.CommunityToolkit.UI.Views.TabView, TabViewItem, TabTappedEventArgs and LazyView<T>:
// a view that holds its tabs in a strip, shows the selected tab's content (built on first show) and switches
// when a tab is tapped or SelectedIndex is set.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum TabStripPlacement
    {
        Top,
        Bottom
    }

    public class TabTappedEventArgs : EventArgs
    {
        public TabTappedEventArgs(int position) => Position = position;

        public int Position { get; }
    }

    public abstract class BaseLazyView : ContentView
    {
        public bool IsLoaded { get; protected set; }

        public abstract Task LoadViewAsync();
    }

    public class LazyView<TView> : BaseLazyView where TView : View, new()
    {
        public override Task LoadViewAsync()
        {
            if (!IsLoaded)
            {
                Content = new TView();
                IsLoaded = true;
            }
            return Task.CompletedTask;
        }
    }

    [ContentProperty(nameof(Content))]
    public class TabViewItem : TemplatedView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem), string.Empty);

        public static readonly BindableProperty TextColorProperty = Styled(nameof(TextColor), typeof(Color), Color.Default);

        public static readonly BindableProperty TextColorSelectedProperty = Styled(nameof(TextColorSelected), typeof(Color), Color.Default);

        public static readonly BindableProperty FontFamilyProperty = Styled(nameof(FontFamily), typeof(string), null);

        public static readonly BindableProperty FontFamilySelectedProperty = Styled(nameof(FontFamilySelected), typeof(string), null);

        public static readonly BindableProperty FontAttributesProperty = Styled(nameof(FontAttributes), typeof(FontAttributes), FontAttributes.None);

        public static readonly BindableProperty FontAttributesSelectedProperty = Styled(nameof(FontAttributesSelected), typeof(FontAttributes), FontAttributes.None);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewItem), 14d);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem));

        public static readonly BindableProperty IsSelectedProperty = Styled(nameof(IsSelected), typeof(bool), false);

        // What the tab shows now: the selected or the plain look (the item template binds these).
        public static readonly BindableProperty CurrentTextColorProperty =
            BindableProperty.Create(nameof(CurrentTextColor), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty CurrentFontFamilyProperty =
            BindableProperty.Create(nameof(CurrentFontFamily), typeof(string), typeof(TabViewItem));

        public static readonly BindableProperty CurrentFontAttributesProperty =
            BindableProperty.Create(nameof(CurrentFontAttributes), typeof(FontAttributes), typeof(TabViewItem), FontAttributes.None);

        /// <summary>
        /// The default template is a Label bound to Text only, so TextColor, FontFamily,
        /// FontAttributes, FontSize and the Current* values leave a tab's look unchanged unless
        /// another template binds them. The toolkit's default tab template draws the tab's icon and
        /// text styled by these properties.
        /// </summary>
        static readonly ControlTemplate DefaultTemplate = new ControlTemplate(() =>
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new TemplateBinding(nameof(Text)));
            return label;
        });

        public TabViewItem()
        {
            ControlTemplate = DefaultTemplate;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => TabView?.Tap(this)) });
        }

        public event EventHandler<TabTappedEventArgs> TabTapped;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color TextColorSelected
        {
            get => (Color)GetValue(TextColorSelectedProperty);
            set => SetValue(TextColorSelectedProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public string FontFamilySelected
        {
            get => (string)GetValue(FontFamilySelectedProperty);
            set => SetValue(FontFamilySelectedProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public FontAttributes FontAttributesSelected
        {
            get => (FontAttributes)GetValue(FontAttributesSelectedProperty);
            set => SetValue(FontAttributesSelectedProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public Color CurrentTextColor => (Color)GetValue(CurrentTextColorProperty);

        public string CurrentFontFamily => (string)GetValue(CurrentFontFamilyProperty);

        public FontAttributes CurrentFontAttributes => (FontAttributes)GetValue(CurrentFontAttributesProperty);

        static BindableProperty Styled(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(TabViewItem), defaultValue, propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());

        void UpdateCurrent()
        {
            SetValue(CurrentTextColorProperty, IsSelected && !TextColorSelected.IsDefault ? TextColorSelected : TextColor);
            SetValue(CurrentFontFamilyProperty, IsSelected && FontFamilySelected != null ? FontFamilySelected : FontFamily);
            SetValue(CurrentFontAttributesProperty, IsSelected ? FontAttributesSelected : FontAttributes);
        }

        internal TabView TabView { get; set; }

        internal void OnTabTapped(int position) => TabTapped?.Invoke(this, new TabTappedEventArgs(position));
    }

    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((TabView)b).ShowSelected());

        public static readonly BindableProperty TabStripPlacementProperty =
            BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top,
                propertyChanged: (b, o, n) => ((TabView)b).PlaceStrip());

        public static readonly BindableProperty TabStripBackgroundColorProperty =
            BindableProperty.Create(nameof(TabStripBackgroundColor), typeof(Color), typeof(TabView), Color.Default,
                propertyChanged: (b, o, n) => ((TabView)b).strip.BackgroundColor = (Color)n);

        /// <summary>
        /// TabIndicatorColor is only stored: this stub draws no selection indicator, while the
        /// toolkit draws a bar in this colour at the selected tab.
        /// </summary>
        public static readonly BindableProperty TabIndicatorColorProperty =
            BindableProperty.Create(nameof(TabIndicatorColor), typeof(Color), typeof(TabView), Color.Default);

        /// <summary>
        /// IsTabTransitionEnabled is only stored: here a new selection swaps the content at once,
        /// with none of the toolkit's animated transition.
        /// </summary>
        public static readonly BindableProperty IsTabTransitionEnabledProperty =
            BindableProperty.Create(nameof(IsTabTransitionEnabled), typeof(bool), typeof(TabView), true);

        readonly StackLayout strip = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly ContentView contentArea = new ContentView();
        readonly Grid grid = new Grid { RowSpacing = 0 };

        public TabView()
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.Children.Add(strip);
            grid.Children.Add(contentArea);
            PlaceStrip();
            Content = grid;
            TabItems.CollectionChanged += OnTabItemsChanged;
        }

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public TabStripPlacement TabStripPlacement
        {
            get => (TabStripPlacement)GetValue(TabStripPlacementProperty);
            set => SetValue(TabStripPlacementProperty, value);
        }

        public Color TabStripBackgroundColor
        {
            get => (Color)GetValue(TabStripBackgroundColorProperty);
            set => SetValue(TabStripBackgroundColorProperty, value);
        }

        public Color TabIndicatorColor
        {
            get => (Color)GetValue(TabIndicatorColorProperty);
            set => SetValue(TabIndicatorColorProperty, value);
        }

        public bool IsTabTransitionEnabled
        {
            get => (bool)GetValue(IsTabTransitionEnabledProperty);
            set => SetValue(IsTabTransitionEnabledProperty, value);
        }

        internal void Tap(TabViewItem item)
        {
            var position = TabItems.IndexOf(item);
            item.OnTabTapped(position);
            SelectedIndex = position;
        }

        void OnTabItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            strip.Children.Clear();
            foreach (var item in TabItems)
            {
                item.TabView = this;
                strip.Children.Add(item);
            }
            if (SelectedIndex < 0 && TabItems.Count > 0)
                SelectedIndex = 0;
            else
                ShowSelected();
        }

        void PlaceStrip()
        {
            var top = TabStripPlacement == TabStripPlacement.Top;
            Grid.SetRow(strip, top ? 0 : 1);
            Grid.SetRow(contentArea, top ? 1 : 0);
            grid.RowDefinitions[0].Height = top ? GridLength.Auto : GridLength.Star;
            grid.RowDefinitions[1].Height = top ? GridLength.Star : GridLength.Auto;
        }

        async void ShowSelected()
        {
            for (var i = 0; i < TabItems.Count; i++)
                TabItems[i].IsSelected = i == SelectedIndex;
            if (SelectedIndex < 0 || SelectedIndex >= TabItems.Count)
            {
                contentArea.Content = null;
                return;
            }
            var content = TabItems[SelectedIndex].Content;
            contentArea.Content = content;
            if (content is BaseLazyView lazy && !lazy.IsLoaded)
                await lazy.LoadViewAsync();
        }
    }
}
