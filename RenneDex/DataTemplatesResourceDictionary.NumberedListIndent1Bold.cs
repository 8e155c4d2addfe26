/*
 * Builds a numbered-list view in code: a vertical StackLayout inside a styled ContentView, fed by
 * converting the bound component into items. The nested item template draws each item as a
 * horizontal row. Both templates resolve styles and converters through FindResource, which checks
 * root before the application's resources.
 */
using RenneDex.Controls;
using Xamarin.Forms;

namespace RenneDex {
    public partial class DataTemplatesResourceDictionary {
        private sealed partial class NumberedListTemplate {
            internal object LoadDataTemplate() {
                var list = new StackLayout {
                    Orientation = StackOrientation.Vertical
                };
                // The "." path hands the whole binding context to the converter, whose output
                // items must expose Index and Value for the row bindings.
                list.SetBinding(BindableLayout.ItemsSourceProperty,
                    new Binding(".", converter: FindResource<IValueConverter>(root, "ToNumberedListConverter")));
                // Each row template gets the same root, so rows resolve resources from the same
                // dictionary as the list.
                var itemTemplate = new DataTemplate(new NumberedListItemTemplate { root = root }.LoadDataTemplate);
                BindableLayout.SetItemTemplate(list, itemTemplate);

                var view = new ContentView {
                    Style = FindResource<Style>(root, "BulletIndentedComponentStyle")
                };
                view.Content = list;
                return view;
            }

            /// <summary>
            /// A null root or a missing key falls through to application resources; a key absent
            /// there too, or of the wrong type, fails.
            /// </summary>
            private static T FindResource<T>(DataTemplatesResourceDictionary root, string key) {
                if (root != null && root.TryGetValue(key, out var value))
                    return (T)value;
                return (T)Application.Current.Resources[key];
            }

            internal sealed class NumberedListItemTemplate {
                internal DataTemplatesResourceDictionary root;

                internal object LoadDataTemplate() {
                    var row = new StackLayout {
                        Orientation = StackOrientation.Horizontal
                    };

                    var index = new Label();
                    // An Index of 3 shows as "3.".
                    index.SetBinding(Label.TextProperty, new Binding("Index", stringFormat: "{0}."));
                    index.Style = FindResource<Style>(root, "BodyBoldStyle");
                    row.Children.Add(index);

                    var text = new DefaultBranelinLabel();
                    text.SetBinding(Label.TextProperty,
                        new Binding("Value", converter: FindResource<IValueConverter>(root, "StringToMarkdownConverter")));
                    text.Style = FindResource<Style>(root, "BodyBoldStyle");
                    text.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
                    row.Children.Add(text);

                    var view = new ContentView();
                    view.Content = row;
                    return view;
                }
            }
        }

        private sealed partial class NumberedListTemplate {
            internal object[] parentValues;
            internal DataTemplatesResourceDictionary root;
        }
    }
}
