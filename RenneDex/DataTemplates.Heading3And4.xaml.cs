/*
 * Builds the H3 and H4 heading views. Each template wraps a markdown-converted label bound to Text
 * in a ContentView styled BodyComponentStyle, and the two differ only in their label style key.
 * Lookups use the static FindResource over parentValues, which throws when a key is found nowhere.
 */
#pragma warning disable
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;

namespace RenneDex
{
	public partial class DataTemplatesResourceDictionary : global::Xamarin.Forms.ResourceDictionary
	{
		private sealed partial class Heading3Template
		{
			internal object LoadDataTemplate()
			{
				var markdownBody = new DefaultBranelinLabel();
				var templatContent = new ContentView();
				// A fresh NameScope for each created view keeps names registered inside one
				// instance apart from those of another.
				NameScope.SetNameScope(templatContent, new NameScope());
				// BodyComponentStyle, not the BodyHeaderComponentStyle the bold headings use.
				templatContent.Style = (Style)FindResource(parentValues, "BodyComponentStyle");
				markdownBody.SetBinding(Label.TextProperty, new Binding(nameof(LocalizedTextComponent.Text), converter: (IValueConverter)FindResource(parentValues, "StringToMarkdownConverter")));
				markdownBody.Style = (Style)FindResource(parentValues, "H3RegularStyle");
				markdownBody.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
				templatContent.Content = markdownBody;
				return templatContent;
			}
		}

		private sealed class Heading4Template
		{
			internal object[] parentValues;
			internal DataTemplatesResourceDictionary root;

			public Heading4Template()
			{
			}

			internal object LoadDataTemplate()
			{
				var markdownBody = new DefaultBranelinLabel();
				var templatContent = new ContentView();
				NameScope.SetNameScope(templatContent, new NameScope());
				templatContent.Style = (Style)FindResource(parentValues, "BodyComponentStyle");
				markdownBody.SetBinding(Label.TextProperty, new Binding(nameof(LocalizedTextComponent.Text), converter: (IValueConverter)FindResource(parentValues, "StringToMarkdownConverter")));
				markdownBody.Style = (Style)FindResource(parentValues, "H4RegularStyle");
				markdownBody.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
				templatContent.Content = markdownBody;
				return templatContent;
			}
		}

		private sealed partial class Heading3Template
		{
			internal object[] parentValues;
			internal DataTemplatesResourceDictionary root;

			public Heading3Template()
			{
			}
		}
	}
}
