/*
 * Provides the static FindResource that walks a template's parentValues, and builds the headline
 * and footnote text views. Both go through LoadTextTemplate, which returns a BodyComponentStyle
 * ContentView holding a markdown-converted label bound to Text. The two differ only in the label
 * style key they pass.
 */
namespace RenneDex
{
    using System.Collections.Generic;
    using Xamarin.Forms;

    public partial class DataTemplatesResourceDictionary
    {
        /// <summary>
        /// Overloads the instance FindResource(string) but throws instead of returning null.
        /// parentValues must be non-null, since the loop reads it directly; each parent is tried as
        /// a dictionary, then as a VisualElement's Resources, and the first hit wins before
        /// application resources.
        /// </summary>
        private static object FindResource(object[] parentValues, string key)
        {
            foreach (var parent in parentValues)
            {
                if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
                {
                    return value;
                }

                if (parent is VisualElement element && element.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
            {
                return applicationValue;
            }

            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        private static object LoadTextTemplate(object[] parentValues, string labelStyleKey)
        {
            var control = new ContentView();
            control.Style = (Style)FindResource(parentValues, "BodyComponentStyle");
            var defaultBranelinLabel = new RenneDex.Controls.DefaultBranelinLabel();
            var converter = (IValueConverter)FindResource(parentValues, "StringToMarkdownConverter");
            defaultBranelinLabel.SetBinding(Label.TextProperty, new Binding("Text", converter: converter));
            defaultBranelinLabel.Style = (Style)FindResource(parentValues, labelStyleKey);
            defaultBranelinLabel.SetValue(RenneDex.Controls.DefaultBranelinLabel.AutoSizeTextProperty, false);
            // Setting ContentProperty has the same effect as assigning Content.
            control.SetValue(ContentView.ContentProperty, defaultBranelinLabel);
            return control;
        }

        private sealed partial class HeadlineTextTemplate
        {
            internal object LoadDataTemplate()
            {
                return LoadTextTemplate(parentValues, "HeadlineRegularStyle");
            }
        }

        private sealed class FootnoteTextTemplate
        {
            internal object[] parentValues;
            internal DataTemplatesResourceDictionary root;

            internal object LoadDataTemplate()
            {
                return LoadTextTemplate(parentValues, "FootnoteRegularStyle");
            }
        }

        private sealed partial class HeadlineTextTemplate
        {
            internal object[] parentValues;
            internal DataTemplatesResourceDictionary root;
        }
    }
}
