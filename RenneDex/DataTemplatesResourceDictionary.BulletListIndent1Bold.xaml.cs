/*
 * Builds, in code, the data templates of a resource dictionary loaded from XAML. Styles and
 * converters are looked up by key, first in this dictionary and then in the application resources.
 * The bullet-indented template stacks items vertically, taking them from the bound object after a
 * list converter has run. A nested template renders each item as a bullet label beside a label
 * whose text comes from markdown. Nested loaders reach the dictionary through their root field, so
 * root must be set before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using RenneDex.Controls;
using RenneDex.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : Xamarin.Forms.ResourceDictionary
    {
        /// <summary>
        /// A null dictionary goes straight to the application fallback. A key found in neither
        /// place throws KeyNotFoundException instead of returning null, so a missing style or
        /// converter fails when the template is built.
        /// </summary>
        private static object FindTemplateResource(Xamarin.Forms.ResourceDictionary resources, string key)
        {
            object value;
            if (resources != null && resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private sealed partial class BulletIndentedComponentTemplate
        {
            internal object LoadDataTemplate()
            {
                var contentView = new ContentView();
                contentView.Style = (Style)FindTemplateResource(root, "BulletIndentedComponentStyle");

                var stackLayout = new StackLayout();
                stackLayout.Orientation = StackOrientation.Vertical;
                // The "." path binds the whole context object, and the converter turns it into the
                // sequence the bindable layout iterates.
                stackLayout.SetBinding(
                    BindableLayout.ItemsSourceProperty,
                    new Binding(".", converter: (IValueConverter)FindTemplateResource(root, "ToNumberedListConverter")));

                var itemTemplateLoader = new NumberedListItemTemplate();
                // Root is set here because every resource lookup in the item template goes through
                // it.
                itemTemplateLoader.root = root;
                // DataTemplate keeps the method as a factory, so each list item gets its own
                // freshly built view.
                var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
                BindableLayout.SetItemTemplate(stackLayout, itemTemplate);

                contentView.Content = stackLayout;
                return contentView;
            }

            internal sealed class NumberedListItemTemplate
            {
                internal DataTemplatesResourceDictionary root;

                public NumberedListItemTemplate()
                {
                }

                internal object LoadDataTemplate()
                {
                    var contentView = new ContentView();

                    var stackLayout = new StackLayout();
                    stackLayout.Orientation = StackOrientation.Horizontal;

                    var bulletLabel = new Label();
                    bulletLabel.Text = AppResources.Bullet;
                    bulletLabel.Style = (Style)FindTemplateResource(root, "BodyBoldStyle");
                    stackLayout.Children.Add(bulletLabel);

                    var textLabel = new DefaultBranelinLabel();
                    // Each item must expose a Value property, and its string goes through the
                    // markdown converter before display.
                    textLabel.SetBinding(
                        Label.TextProperty,
                        new Binding("Value", converter: (IValueConverter)FindTemplateResource(root, "StringToMarkdownConverter")));
                    textLabel.Style = (Style)FindTemplateResource(root, "BodyBoldStyle");
                    textLabel.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
                    stackLayout.Children.Add(textLabel);

                    contentView.Content = stackLayout;
                    return contentView;
                }
            }
        }

        private sealed partial class NextComponentTemplate
        {
            public NextComponentTemplate()
            {
            }
        }
    }
}
