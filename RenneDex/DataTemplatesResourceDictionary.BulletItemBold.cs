/*
 * Makes a DataTemplate whose rows show a bold bullet beside bold markdown text bound to the item's
 * Value.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenneDex
{
	public partial class DataTemplatesResourceDictionary : ResourceDictionary
	{
		private DataTemplate CreateNumberedListItemTemplate()
		{
			// The styles and the converter are looked up inside the factory, so each row's
			// creation repeats those lookups.
			var dataTemplate2 = new DataTemplate(() =>
			{
				var valueLabel = new Controls.DefaultBranelinLabel
				{
					Style = (Style)FindStaticResource("BodyBoldStyle"),
					AutoSizeText = false
				};
				valueLabel.SetBinding(Label.TextProperty,
					new Binding("Value", converter: (IValueConverter)FindStaticResource("StringToMarkdownConverter")));

				var contenView = new ContentView
				{
					Content = new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							new Label
							{
								// The text is fixed from the string resources, not bound.
								Text = Strings.AppResources.Bullet,
								Style = (Style)FindStaticResource("BodyBoldStyle")
							},
							valueLabel
						}
					}
				};
				return contenView;
			});
			return dataTemplate2;
		}
	}
}
