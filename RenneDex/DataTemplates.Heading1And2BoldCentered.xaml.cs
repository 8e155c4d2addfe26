/*
 * Provides FindStaticResource, the lookup the bold heading templates share, and builds the
 * centered bold H1 and H2 heading views. Each centered template uses the bold heading layout with
 * its label's horizontal text alignment set to Center.
 */
using System.Collections.Generic;

using RenneDex.Controls;

using Xamarin.Forms;

#nullable disable
namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Walks parentValues in order, treating each entry as a ResourceDictionary itself or, for
        /// a VisualElement, through its Resources, and skipping anything else; a null parentValues
        /// goes straight to the application. Example: for parents [page, dict] with the key in
        /// both, the page's value is returned.
        /// </summary>
        private static object FindStaticResource(object[] parentValues, string key)
        {
            if (parentValues != null)
            {
                foreach (var parent in parentValues)
                {
                    var resources = parent as ResourceDictionary ?? (parent as VisualElement)?.Resources;
                    if (resources != null && resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue;
            }

            // Reached when neither the parents nor the application hold the key, including when
            // Application.Current is null.
            throw new KeyNotFoundException(key);
        }

        private sealed partial class Heading1BoldCenteredTemplate
        {
            internal object LoadDataTemplate()
            {
                var view = new ContentView();
                view.Style = (Style)FindStaticResource(parentValues, "BodyHeaderComponentStyle");

                var label = new DefaultBranelinLabel();
                label.SetBinding(Label.TextProperty, new Binding("Text", converter: (IValueConverter)FindStaticResource(parentValues, "StringToMarkdownConverter")));
                label.Style = (Style)FindStaticResource(parentValues, "H1BoldStyle");
                // A local value, so it overrides any HorizontalTextAlignment set by the
                // H1BoldStyle setters.
                label.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
                label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);

                view.Content = label;
                return view;
            }
        }

        private sealed class Heading2BoldCenteredTemplate
        {
            internal object[] parentValues;

            internal DataTemplatesResourceDictionary root;

            public Heading2BoldCenteredTemplate()
            {
            }

            internal object LoadDataTemplate()
            {
                var view = new ContentView();
                view.Style = (Style)FindStaticResource(parentValues, "BodyHeaderComponentStyle");

                var label = new DefaultBranelinLabel();
                label.SetBinding(Label.TextProperty, new Binding("Text", converter: (IValueConverter)FindStaticResource(parentValues, "StringToMarkdownConverter")));
                label.Style = (Style)FindStaticResource(parentValues, "H2BoldStyle");
                label.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
                label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);

                view.Content = label;
                return view;
            }
        }

        private sealed partial class Heading1BoldCenteredTemplate
        {
            internal object[] parentValues;

            internal DataTemplatesResourceDictionary root;

            public Heading1BoldCenteredTemplate()
            {
            }
        }
    }
}
