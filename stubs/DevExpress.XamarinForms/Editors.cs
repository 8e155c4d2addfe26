// Stand-in for DevExpress.XamarinForms.Editors: ComboBoxEdit (a picker of items shown through DisplayMember, with
// item templates and a label), CheckEdit (a labelled box checked or not by a tap) and Initializer.Init, under the
// editors' XAML namespace.
using System;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/editors", "DevExpress.XamarinForms.Editors")]

namespace DevExpress.XamarinForms.Editors
{
    public static class Initializer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;
    }

    /// <summary>
    /// In this stub, ItemTemplate, SelectedItemTemplate, the border and drop-down colors and
    /// LabelText and LabelColor are only stored and change nothing on screen, unlike the DevExpress
    /// ComboBoxEdit, which draws its items with those templates and shows its label.
    /// </summary>
    public class ComboBoxEdit : Picker
    {
        public static readonly BindableProperty DisplayMemberProperty =
            BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(ComboBoxEdit),
                propertyChanged: (b, o, n) => ((ComboBoxEdit)b).ItemDisplayBinding = n == null ? null : new Binding((string)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ComboBoxEdit));

        public static readonly BindableProperty SelectedItemTemplateProperty =
            BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(ComboBoxEdit));

        public static readonly BindableProperty DropDownSelectedItemBackgroundColorProperty =
            BindableProperty.Create(nameof(DropDownSelectedItemBackgroundColor), typeof(Color), typeof(ComboBoxEdit), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ComboBoxEdit), Color.Default);

        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(ComboBoxEdit));

        public static readonly BindableProperty LabelColorProperty =
            BindableProperty.Create(nameof(LabelColor), typeof(Color), typeof(ComboBoxEdit), Color.Default);

        public string DisplayMember
        {
            get => (string)GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate SelectedItemTemplate
        {
            get => (DataTemplate)GetValue(SelectedItemTemplateProperty);
            set => SetValue(SelectedItemTemplateProperty, value);
        }

        public Color DropDownSelectedItemBackgroundColor
        {
            get => (Color)GetValue(DropDownSelectedItemBackgroundColorProperty);
            set => SetValue(DropDownSelectedItemBackgroundColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public Color LabelColor
        {
            get => (Color)GetValue(LabelColorProperty);
            set => SetValue(LabelColorProperty, value);
        }
    }

    public class CheckEdit : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(CheckEdit), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CheckEdit)b).OnIsCheckedChanged());

        private readonly Label _box = new Label { Text = "\u2610" };
        private readonly Label _label = new Label { VerticalTextAlignment = TextAlignment.Center };

        public CheckEdit()
        {
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _box, _label } };
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = IsChecked != true) });
        }

        public event EventHandler CheckedChanged;

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public string Label { get => _label.Text; set => _label.Text = value; }

        public double LabelFontSize { get => _label.FontSize; set => _label.FontSize = value; }

        private void OnIsCheckedChanged()
        {
            _box.Text = IsChecked == true ? "\u2611" : "\u2610";
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
