/*
 * Two header templates that differ only in the key of the label's style.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using RenneDex.Controls;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : global::Xamarin.Forms.ResourceDictionary
    {
        DataTemplate CreateBodyHeaderH3Template()
        {
            return new DataTemplate(() => CreateBodyHeaderView("H3BoldStyle"));
        }

        DataTemplate CreateBodyHeaderH4Template()
        {
            return new DataTemplate(() => CreateBodyHeaderView("H4BoldStyle"));
        }

        /// <summary>
        /// Resources are looked up on every call, so a template built here repeats the lookups for
        /// every view it creates.
        /// </summary>
        ContentView CreateBodyHeaderView(string labelStyleKey)
        {
            var contentView = new ContentView
            {
                Style = (Style)FindResource("BodyHeaderComponentStyle")
            };

            var label = new DefaultBranelinLabel();
            // The bound object must expose Text, and the converter runs on each value before
            // display.
            label.SetBinding(Label.TextProperty, new Binding("Text", converter: (IValueConverter)FindResource("StringToMarkdownConverter")));
            label.Style = (Style)FindResource(labelStyleKey);
            // This is a local value, so it wins over any AutoSizeText the style sets.
            label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);

            contentView.Content = label;
            return contentView;
        }
    }
}
