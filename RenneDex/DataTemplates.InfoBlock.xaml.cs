/*
 * Builds a data template for an info card: each instance is a content view holding a flat, light
 * blue frame, whose two-column grid puts an info icon beside a label bound to a Text value through
 * a Markdown converter. Styles, colour and converter come from a lookup that checks this
 * dictionary, then application resources, and throws if neither has the key.
 */
using System.Collections.Generic;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using Xamarin.Forms;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary
    {
        private DataTemplate CreateLocalizedTextInfoCardTemplate()
        {
            // The factory runs once per created item, so every card gets its own controls, and a
            // missing resource key throws only when a card is created.
            return new DataTemplate(() =>
            {
                var template = new ContentView
                {
                    Style = (Style)FindLocalizedTextCardResource("CardComponentStyle")
                };

                var cardFrame = new Frame
                {
                    BorderColor = Color.Transparent,
                    HasShadow = false,
                    BackgroundColor = (Color)FindLocalizedTextCardResource("SystemBlueB50"),
                    Padding = new Thickness(8, 16, 16, 16)
                };

                var grid = new Grid
                {
                    Padding = new Thickness(0)
                };
                // Star widths of 1.2 and 8.8 split the row so the icon column gets 12% and the
                // text column 88%.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.8, GridUnitType.Star) });

                var icon = new SVGControl
                {
                    Margin = new Thickness(8, -8, 8, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    SvgImageSource = "RenneDex.Graphics.Icon_Info.svg"
                };
                Grid.SetColumn(icon, 0);
                grid.Children.Add(icon);

                var label = new DefaultBranelinLabel();
                Grid.SetColumn(label, 1);
                // The path resolves against each card's BindingContext, so items need a Text
                // property.
                label.SetBinding(Label.TextProperty, new Binding(
                    nameof(LocalizedTextComponent.Text),
                    converter: (IValueConverter)FindLocalizedTextCardResource("StringToMarkdownConverter")));
                label.Style = (Style)FindLocalizedTextCardResource("BodyRegularStyle");
                // This local value overrides any value the style sets.
                label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
                label.HorizontalOptions = LayoutOptions.FillAndExpand;
                label.VerticalOptions = LayoutOptions.Start;
                grid.Children.Add(label);

                cardFrame.Content = grid;
                template.Content = cardFrame;
                return template;
            });
        }

        private object FindLocalizedTextCardResource(string key)
        {
            // Entries here take precedence over application entries with the same key.
            if (TryGetValue(key, out var value))
                return value;

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
