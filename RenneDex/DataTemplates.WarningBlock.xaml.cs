/*
 * Builds a warning card in code: a two-column grid with an SVG icon and a label, wrapped in a
 * coloured frame inside a styled content view. Every style, colour and converter is looked up by
 * key, first here and then in the application's resources, and a missing key throws.
 */
using System.Collections.Generic;
using RenneDex.Controls;
using Xamarin.Forms;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        private View CreateWarningTextCard()
        {
            var grid = new Grid
            {
                Padding = new Thickness(0)
            };
            // Star widths split the row 1.2 to 8.8, so the icon column takes 12% of the width and
            // the text 88%.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.8, GridUnitType.Star) });

            // The negative top margin lifts the icon 8 units into the frame's 16-unit top padding.
            var icon = new SVGControl
            {
                Margin = new Thickness(8, -8, 8, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                SvgImageSource = "RenneDex.Graphics.icon_warning.svg"
            };
            Grid.SetColumn(icon, 0);
            grid.Children.Add(icon);

            var label = new DefaultBranelinLabel();
            Grid.SetColumn(label, 1);
            // The binding has no source, so it reads Text from the card's inherited binding
            // context.
            label.SetBinding(Label.TextProperty, new Binding("Text", converter: (IValueConverter)FindStaticResource("StringToMarkdownConverter")));
            label.Style = (Style)FindStaticResource("BodyRegularStyle");
            label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.VerticalOptions = LayoutOptions.Start;
            grid.Children.Add(label);

            var frame = new Frame
            {
                BorderColor = Color.Transparent,
                HasShadow = false,
                BackgroundColor = (Color)FindStaticResource("SystemWarningW75"),
                Padding = new Thickness(8, 16, 16, 16),
                Content = grid
            };

            return new ContentView
            {
                Style = (Style)FindStaticResource("CardComponentStyle"),
                Content = frame
            };
        }

        /// <summary>
        /// Keys in this dictionary win over application-wide ones, and when Application.Current is
        /// null only this dictionary is searched.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
