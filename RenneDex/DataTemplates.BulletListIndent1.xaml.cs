/*
 * Builds the indented bullet list view, the same layout as the plain bullet list but under
 * BulletIndentedComponentStyle. The outer template hands its root dictionary to the
 * BulletItemTemplate it creates, and both look up resources through
 * BulletItemTemplate.FindResource: root first, then application resources. A key found in neither
 * throws KeyNotFoundException rather than yielding null.
 */
using System.Collections.Generic;
using RenneDex.Controls;
using RenneDex.Strings;
using Xamarin.Forms;

namespace RenneDex {
    public partial class DataTemplatesResourceDictionary : ResourceDictionary {
        private sealed partial class BulletListIndent1Template {
            internal object LoadDataTemplate() {
                var contentView = new ContentView {
                    Style = (Style)BulletItemTemplate.FindResource(root, "BulletIndentedComponentStyle")
                };

                var list = new StackLayout { Orientation = StackOrientation.Vertical };
                list.SetBinding(BindableLayout.ItemsSourceProperty,
                    new Binding(".", converter: (IValueConverter)BulletItemTemplate.FindResource(root, "ToNumberedListConverter")));

                // One BulletItemTemplate serves every item, since DataTemplate calls its
                // LoadDataTemplate once per item; root must be copied here, or lookups skip
                // straight to the application resources.
                var itemTemplate = new BulletItemTemplate { root = root };
                BindableLayout.SetItemTemplate(list, new DataTemplate(itemTemplate.LoadDataTemplate));

                contentView.Content = list;
                return contentView;
            }

            internal sealed class BulletItemTemplate {
                internal DataTemplatesResourceDictionary root;

                internal object LoadDataTemplate() {
                    var row = new StackLayout { Orientation = StackOrientation.Horizontal };

                    var bullet = new Label {
                        Text = AppResources.Bullet,
                        Style = (Style)FindResource(root, "BodyRegularStyle")
                    };
                    row.Children.Add(bullet);

                    var text = new DefaultBranelinLabel();
                    text.SetBinding(Label.TextProperty,
                        new Binding("Value", converter: (IValueConverter)FindResource(root, "StringToMarkdownConverter")));
                    text.Style = (Style)FindResource(root, "BodyRegularStyle");
                    text.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
                    row.Children.Add(text);

                    return new ContentView { Content = row };
                }

                /// <summary>
                /// Example: with root null and the key present only in application resources, this
                /// returns that entry; if neither holds it, it throws with the key in the message.
                /// </summary>
                internal static object FindResource(DataTemplatesResourceDictionary root, string key) {
                    if (root != null && root.TryGetValue(key, out var value)) {
                        return value;
                    }
                    if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                        return value;
                    }
                    throw new KeyNotFoundException($"StaticResource not found for key {key}");
                }
            }
        }

        private sealed partial class BulletListIndent1Template {
            internal object[] parentValues;
            /// <summary>
            /// Set by whoever creates this template; left null, lookups use the application
            /// resources alone.
            /// </summary>
            internal DataTemplatesResourceDictionary root;
        }
    }
}
