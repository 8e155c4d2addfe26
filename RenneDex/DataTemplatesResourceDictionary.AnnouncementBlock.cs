/*
 * Builds an announcement card as a view tree in code: a megaphone image and a markdown-bound label
 * placed side by side in a two-column grid, wrapped in a flat Frame and then a styled ContentView.
 * Styles, colors and the converter come from FindStaticResource, which searches parentValues first
 * and the current Application last.
 */
using System;
using Xamarin.Forms;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        private sealed partial class MegaphoneCardTemplate
        {
            /// <summary>
            /// Each call builds a new, separate view tree, so every card gets its own controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var image = new SVGControl
                {
                    Margin = new Thickness(8, -8, 8, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    SvgImageSource = "RenneDex.Graphics.megaphone_plum.svg"
                };
                Grid.SetColumn(image, 0);

                var label = new DefaultBranelinLabel();
                Grid.SetColumn(label, 1);
                // The binding path is relative to the card's BindingContext, and the converter
                // turns that Text into markdown-rendered content.
                label.SetBinding(Label.TextProperty, new Binding(
                    nameof(LocalizedTextComponent.Text),
                    converter: (IValueConverter)FindStaticResource("StringToMarkdownConverter")));
                label.Style = (Style)FindStaticResource("BodyRegularStyle");
                label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
                label.HorizontalOptions = LayoutOptions.FillAndExpand;
                label.VerticalOptions = LayoutOptions.Start;

                var grid = new Grid
                {
                    Padding = new Thickness(0)
                };
                // The star weights add up to 10, so the image column gets 12% of the width and the
                // label column 88%; a 300-unit card gives 36 and 264.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.8, GridUnitType.Star) });
                grid.Children.Add(image);
                grid.Children.Add(label);

                var frame = new Frame
                {
                    BorderColor = Color.Transparent,
                    HasShadow = false,
                    BackgroundColor = (Color)FindStaticResource("BranelinPlumP50"),
                    Padding = new Thickness(8, 16, 16, 16),
                    Content = grid
                };

                var contentView = new ContentView
                {
                    Style = (Style)FindStaticResource("CardComponentStyle"),
                    Content = frame
                };

                return contentView;
            }

            private object FindStaticResource(string key)
            {
                // The first match in parentValues order wins, and each entry's dictionary is found
                // whether it is a ResourceDictionary, a VisualElement or an Application.
                foreach (var parent in parentValues)
                {
                    var resources = parent as ResourceDictionary
                        ?? (parent as VisualElement)?.Resources
                        ?? (parent as Application)?.Resources;
                    if (resources != null && resources.TryGetValue(key, out var value))
                        return value;
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                // A missing key stops the whole card from being built.
                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }
        }
    }
}
