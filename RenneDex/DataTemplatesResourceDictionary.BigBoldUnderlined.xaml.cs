/*
 * Builds a template view in code: a content view holding a vertical stack with a centred markdown
 * label above a 2-unit-high underline bar. Every style, converter and colour comes from
 * FindStaticResource, which checks this dictionary first and then the application's resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using RenneDex.Controls;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        private object LoadBigBoldUnderlinedTemplate()
        {
            var content = new ContentView();
            var layout = new StackLayout();
            var label = new DefaultBranelinLabel();
            var underline = new BoxView();

            var nameScope = new NameScope();
            // The name scope on the root view lets the label be found by name from the template's
            // root.
            NameScope.SetNameScope(content, nameScope);
            ((INameScope)nameScope).RegisterName("BigBoldUnderlinedLabel", label);
            // The name becomes the StyleId only when no StyleId is set already.
            if (label.StyleId == null)
            {
                label.StyleId = "BigBoldUnderlinedLabel";
            }

            content.Style = (Style)FindStaticResource("BodyComponentStyle");
            layout.Spacing = 0.0;

            label.SetBinding(Label.TextProperty, new Binding("Text", converter: (IValueConverter)FindStaticResource("StringToMarkdownConverter")));
            label.HorizontalOptions = LayoutOptions.Center;
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.Style = (Style)FindStaticResource("BigBoldUnderlinedStyle");
            label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
            layout.Children.Add(label);

            underline.HorizontalOptions = LayoutOptions.Center;
            // With zero stack spacing, this -5 top margin pulls the bar up so it overlaps the
            // label's lower edge.
            underline.Margin = new Thickness(0.0, -5.0, 0.0, 0.0);
            // The label is the binding source, so the bar's requested width is recomputed whenever
            // the label's actual width changes.
            underline.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", converter: (IValueConverter)FindStaticResource("BigBoldUnderlineLengthRatioConverter"), source: label));
            underline.HeightRequest = 2.0;
            underline.Color = (Color)FindStaticResource("BranelinPlumP300");
            layout.Children.Add(underline);

            content.Content = layout;
            return content;
        }
    }
}
