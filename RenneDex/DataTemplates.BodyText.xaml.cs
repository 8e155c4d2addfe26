/*
 * Builds the body text views for a localized text component, start-aligned or centered, by sending
 * both through one shared builder. The builder makes a label with the body style, no automatic
 * text sizing, and Text bound through a markdown converter. It then wraps the label in a styled
 * ContentView. Resource keys are looked up in this dictionary first, then in the application's
 * resources.
 */
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : ResourceDictionary
    {
        void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::RenneDex.DataTemplatesResourceDictionary));
        }
        /// <summary>
        /// Created once when the type initializes, so every caller shares one dictionary and its
        /// resources.
        /// </summary>
        public static DataTemplatesResourceDictionary SharedInstance { get; } = new DataTemplatesResourceDictionary();

        // Body text of a localized text component, aligned to the start.
        View LoadStartAlignedBodyText()
        {
            return CreateBodyTextView(TextAlignment.Start);
        }

        // Body text of a localized text component, centered.
        View LoadCenteredBodyText()
        {
            return CreateBodyTextView(TextAlignment.Center);
        }

        View CreateBodyTextView(TextAlignment alignment)
        {
            var label = new DefaultBranelinLabel
            {
                Style = (Style)FindResource("BodyRegularStyle"),
                HorizontalTextAlignment = alignment
            };
            label.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
            // The path is relative to whatever BindingContext the view receives, so that object is
            // expected to expose Text.
            label.SetBinding(Label.TextProperty, new Binding(nameof(LocalizedTextComponent.Text), converter: (IValueConverter)FindResource("StringToMarkdownConverter")));

            return new ContentView
            {
                Style = (Style)FindResource("BodyComponentStyle"),
                Content = label
            };
        }

        /// <summary>
        /// Local entries win over application entries with the same key.
        /// </summary>
        object FindResource(string key)
        {
            if (TryGetValue(key, out var value))
                return value;
            var applicationResources = Application.Current?.Resources;
            if (applicationResources != null && applicationResources.TryGetValue(key, out value))
                return value;
            // The callers' casts pass null through, so a missing key leaves the style or converter
            // unset rather than throwing.
            return null;
        }
    }
}
