using System.Collections.Generic;
using Xamarin.Forms;

namespace RenneDex
{
	public partial class DataTemplatesResourceDictionary : ResourceDictionary
	{
		private DataTemplate CreateNumberedListTemplate()
		{
			DataTemplate dataTemplate1 = new DataTemplate(() =>
			{
				var stackLayout1 = new StackLayout
				{
					Orientation = StackOrientation.Vertical
				};
				stackLayout1.SetBinding(BindableLayout.ItemsSourceProperty,
					new Binding(".", converter: (IValueConverter)FindStaticResource("ToNumberedListConverter")));
				BindableLayout.SetItemTemplate(stackLayout1, CreateNumberedListItemTemplate());

				return new ContentView
				{
					Style = (Style)FindStaticResource("BulletComponentStyle"),
					Content = stackLayout1
				};
			});
			return dataTemplate1;
		}

		private DataTemplate CreateNumberedListItemTemplate()
		{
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

		private object FindStaticResource(string key)
		{
			if (TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
	}
}
