/*
 * Builds the data template that renders a bound value as a numbered list. The outer template wraps
 * a vertical StackLayout whose items come from converting the whole binding context with the list
 * converter. Each item is drawn by a second template as an index label beside a Markdown-converted
 * value label. Styles and converters are fetched through GetStaticResource.
 */
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.Models.BuiltIn;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        // Bulleted component: shows a LocalizedTextComponent as a numbered list.
        private DataTemplate CreateNumberedListTemplate()
        {
            // The factory delegate runs for each realized view, so every list gets its own
            // controls.
            return new DataTemplate(CreateNumberedListContent);
        }

        private object CreateNumberedListContent()
        {
            var container = new ContentView();
            container.Style = (Style)GetStaticResource("BulletComponentStyle");

            var listLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            // The "." path binds the entire binding context, which the converter turns into the
            // item sequence.
            listLayout.SetBinding(BindableLayout.ItemsSourceProperty,
                new Binding(".", converter: (IValueConverter)GetStaticResource("ToNumberedListConverter")));
            BindableLayout.SetItemTemplate(listLayout, new DataTemplate(CreateNumberedListItem));

            container.Content = listLayout;
            return container;
        }

        private object CreateNumberedListItem()
        {
            var itemLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            var indexLabel = new Label();
            // The format appends a period, so an Index of 3 shows as "3.".
            indexLabel.SetBinding(Label.TextProperty,
                new Binding(nameof(NumberedListItem.Index), stringFormat: "{0}."));
            indexLabel.Style = (Style)GetStaticResource("BodyRegularStyle");
            itemLayout.Children.Add(indexLabel);

            var valueLabel = new DefaultBranelinLabel();
            valueLabel.SetBinding(Label.TextProperty,
                new Binding(nameof(NumberedListItem.Value),
                    converter: (IValueConverter)GetStaticResource("StringToMarkdownConverter")));
            valueLabel.Style = (Style)GetStaticResource("BodyRegularStyle");
            valueLabel.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
            itemLayout.Children.Add(valueLabel);

            return new ContentView { Content = itemLayout };
        }

        private object GetStaticResource(string key)
        {
            // Keys in this dictionary win over application-wide ones; a missing key returns null,
            // and the callers' casts then pass null on.
            if (TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
