/*
 * Builds header views for data templates in code: each loader creates a ContentView that wraps a
 * centered label whose Text binds through a markdown converter, and the two loaders differ only in
 * the label style key. All style and converter lookups go through FindTemplateResource, so a key
 * in this dictionary shadows one in the application's resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenneDex {
	public partial class DataTemplatesResourceDictionary : global::Xamarin.Forms.ResourceDictionary {

		internal object LoadH4BoldHeight18DataTemplate()
		{
			var view = new Xamarin.Forms.ContentView();
			view.Style = (Xamarin.Forms.Style)FindTemplateResource("BodyHeaderComponentStyle");
			var label = new RenneDex.Controls.DefaultBranelinLabel();
			// The binding path resolves against the view's binding context, so the bound item must
			// expose Text.
			label.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("Text", converter: (Xamarin.Forms.IValueConverter)FindTemplateResource("StringToMarkdownConverter")));
			label.Style = (Xamarin.Forms.Style)FindTemplateResource("H4BoldStyle");
			label.SetValue(Xamarin.Forms.Label.HorizontalTextAlignmentProperty, Xamarin.Forms.TextAlignment.Center);
			label.SetValue(RenneDex.Controls.DefaultBranelinLabel.AutoSizeTextProperty, false);
			view.SetValue(Xamarin.Forms.ContentView.ContentProperty, label);
			return view;
		}

		internal object LoadH3BoldHeight16DataTemplate()
		{
			var view = new Xamarin.Forms.ContentView();
			view.Style = (Xamarin.Forms.Style)FindTemplateResource("BodyHeaderComponentStyle");
			var label = new RenneDex.Controls.DefaultBranelinLabel();
			label.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("Text", converter: (Xamarin.Forms.IValueConverter)FindTemplateResource("StringToMarkdownConverter")));
			label.Style = (Xamarin.Forms.Style)FindTemplateResource("H3BoldStyle");
			label.SetValue(Xamarin.Forms.Label.HorizontalTextAlignmentProperty, Xamarin.Forms.TextAlignment.Center);
			label.SetValue(RenneDex.Controls.DefaultBranelinLabel.AutoSizeTextProperty, false);
			view.SetValue(Xamarin.Forms.ContentView.ContentProperty, label);
			return view;
		}

		private object FindTemplateResource(string key)
		{
			if (TryGetValue(key, out var value))
				return value;
			// Application.Current may be null, so both it and its resources are checked before the
			// fallback lookup.
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			// A key missing in both places throws instead of leaving the style or converter null.
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
	}
}
