/*
 * Builds the bold H1 and H2 heading views. Each template passes its parentValues and its label
 * style key to the shared CreateHeaderView, which returns a BodyHeaderComponentStyle ContentView
 * holding a markdown-converted label bound to Text. Lookups go through FindStaticResource, so a
 * key missing from both the parents and the application throws.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary : Xamarin.Forms.ResourceDictionary
    {
		private sealed partial class H1HeaderTemplate
		{
			internal object LoadDataTemplate()
			{
				return CreateHeaderView(parentValues, "H1BoldStyle");
			}
		}

		private sealed class H2HeaderTemplate
		{
			internal object[] parentValues;

			internal DataTemplatesResourceDictionary root;

			public H2HeaderTemplate()
			{
			}

			internal object LoadDataTemplate()
			{
				return CreateHeaderView(parentValues, "H2BoldStyle");
			}
		}

		private sealed partial class H1HeaderTemplate
		{
			internal object[] parentValues;

			internal DataTemplatesResourceDictionary root;

			public H1HeaderTemplate()
			{
			}
		}

		/// <summary>
		/// Every key is searched first in parents, in order, and the first entry holding it wins
		/// over the application resources.
		/// </summary>
		private static ContentView CreateHeaderView(object[] parents, string labelStyleKey)
		{
			ContentView contentView = new ContentView();
			contentView.Style = (Style)FindStaticResource(parents, "BodyHeaderComponentStyle");

			Controls.DefaultBranelinLabel defaultBranelinLabel = new Controls.DefaultBranelinLabel();
			IValueConverter converter = (IValueConverter)FindStaticResource(parents, "StringToMarkdownConverter");
			// Text is resolved against the view's BindingContext once the template is applied.
			defaultBranelinLabel.SetBinding(Label.TextProperty, new Binding("Text", converter: converter));
			defaultBranelinLabel.Style = (Style)FindStaticResource(parents, labelStyleKey);
			defaultBranelinLabel.SetValue(Controls.DefaultBranelinLabel.AutoSizeTextProperty, false);

			contentView.Content = defaultBranelinLabel;
			return contentView;
		}
	}
}
