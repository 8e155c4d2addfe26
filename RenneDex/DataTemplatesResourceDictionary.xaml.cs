/*
 * Builds the numbered-list component in code: a styled ContentView holds a vertical StackLayout
 * whose items come from passing the whole binding context through ToNumberedListConverter.
 * NumberedListItemTemplate draws each item as a horizontal row with an index label and a
 * Markdown-converted value label. Styles and converters come from FindStaticResource, which is
 * handed a parentValues array. The outer template puts its own item template, layout and view in
 * front of that array before giving it, with the same root, to the item loader.
 */
using System.Linq;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : global::Xamarin.Forms.ResourceDictionary {
        private sealed partial class NumberedListComponentTemplate {
            internal object LoadDataTemplate() {
                var itemTemplate = new global::Xamarin.Forms.DataTemplate();
                var listLayout = new global::Xamarin.Forms.StackLayout();
                var componentView = new global::Xamarin.Forms.ContentView();
                // Each component view gets its own NameScope, so names inside one instance of the
                // template stay apart from names in any other instance.
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(componentView, new global::Xamarin.Forms.Internals.NameScope());
                componentView.Style = (global::Xamarin.Forms.Style)FindStaticResource(parentValues, "BulletIndentedComponentStyle");
                listLayout.Orientation = global::Xamarin.Forms.StackOrientation.Vertical;
                // The "." path gives the converter the whole binding context rather than one
                // property of it.
                var toNumberedList = (global::Xamarin.Forms.IValueConverter)FindStaticResource(parentValues, "ToNumberedListConverter");
                listLayout.SetBinding(global::Xamarin.Forms.BindableLayout.ItemsSourceProperty, new global::Xamarin.Forms.Binding(".", converter: toNumberedList));
                // The new array lists the item template, layout and view first, then the outer
                // parentValues. An item-level lookup therefore reaches the nearest objects before
                // the outer ones.
                var itemLoader = new NumberedListItemTemplate {
                    parentValues = new object[] { itemTemplate, listLayout, componentView }.Concat(parentValues).ToArray(),
                    root = root
                };
                ((global::Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = itemLoader.LoadDataTemplate;
                listLayout.SetValue(global::Xamarin.Forms.BindableLayout.ItemTemplateProperty, itemTemplate);
                componentView.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, listLayout);
                return componentView;
            }

            internal sealed class NumberedListItemTemplate {
                internal object[] parentValues;
                internal DataTemplatesResourceDictionary root;

                /// <summary>
                /// Runs once for each item in the list. Index and Value resolve against that item,
                /// which comes from the converted list.
                /// </summary>
                internal object LoadDataTemplate() {
                    var indexLabel = new global::Xamarin.Forms.Label();
                    var valueLabel = new RenneDex.Controls.DefaultBranelinLabel();
                    var itemLayout = new global::Xamarin.Forms.StackLayout();
                    var itemView = new global::Xamarin.Forms.ContentView();
                    global::Xamarin.Forms.Internals.NameScope.SetNameScope(itemView, new global::Xamarin.Forms.Internals.NameScope());
                    itemLayout.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
                    // The format adds a period after the index, so an Index of 3 shows as "3.".
                    indexLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Index", stringFormat: "{0}."));
                    // Both labels use BodyRegularStyle, looked up through this item's extended
                    // parentValues chain.
                    indexLabel.Style = (global::Xamarin.Forms.Style)FindStaticResource(parentValues, "BodyRegularStyle");
                    itemLayout.Children.Add(indexLabel);
                    var toMarkdown = (global::Xamarin.Forms.IValueConverter)FindStaticResource(parentValues, "StringToMarkdownConverter");
                    valueLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Value", converter: toMarkdown));
                    valueLabel.Style = (global::Xamarin.Forms.Style)FindStaticResource(parentValues, "BodyRegularStyle");
                    valueLabel.SetValue(RenneDex.Controls.DefaultBranelinLabel.AutoSizeTextProperty, false);
                    itemLayout.Children.Add(valueLabel);
                    itemView.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, itemLayout);
                    return itemView;
                }
            }
        }
    }
}
