/*
 * Headline and footnote templates that share one builder and differ only in the label's style key.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        internal DataTemplate CreateHeadlineTextComponentTemplate()
        {
            return new DataTemplate(() => CreateTextComponentView("HeadlineBoldStyle"));
        }

        internal DataTemplate CreateFootnoteTextComponentTemplate()
        {
            return new DataTemplate(() => CreateTextComponentView("FootnoteBoldStyle"));
        }

        /// <summary>
        /// Each call builds a new container holding a single label. The lookups for its container
        /// style, converter and label style happen on every call.
        /// </summary>
        private ContentView CreateTextComponentView(string labelStyleKey)
        {
            var container = new ContentView();
            container.Style = (Style)FindTemplateResource("BodyHeaderComponentStyle");

            var label = new DefaultBranelinLabel();
            var converter = (IValueConverter)FindTemplateResource("StringToMarkdownConverter");
            // nameof yields "Text", so the path follows the LocalizedTextComponent property name
            // at compile time.
            label.SetBinding(Label.TextProperty, new Binding(nameof(LocalizedTextComponent.Text), converter: converter));
            label.Style = (Style)FindTemplateResource(labelStyleKey);
            // This is a local value, so the style cannot turn AutoSizeText back on.
            label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);

            container.Content = label;
            return container;
        }
    }
}
