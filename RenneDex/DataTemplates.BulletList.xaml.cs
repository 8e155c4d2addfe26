/*
 * Builds the bullet list view: a styled ContentView holding a vertical StackLayout whose items
 * come from ToNumberedListConverter, each drawn by CreateBulletItemView as a bullet label beside
 * markdown text bound to the item's Value. Resources come from the instance FindResource, so a
 * missing key leaves a style or converter unset.
 */
using System.Collections.Generic;
using RenneDex.Controls;
using RenneDex.Models.BuiltIn;
using RenneDex.Strings;
using Xamarin.Forms;

namespace RenneDex
{
	public partial class DataTemplatesResourceDictionary : ResourceDictionary
	{
		private object CreateBulletComponentView()
		{
			var component = new ContentView
			{
				Style = (Style)FindResource("BulletComponentStyle")
			};

			var bulletList = new StackLayout
			{
				Orientation = StackOrientation.Vertical
			};
			// Path "." binds the whole BindingContext, so the converter receives the component
			// itself rather than one of its properties.
			bulletList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(".", converter: (IValueConverter)FindResource("ToNumberedListConverter")));
			BindableLayout.SetItemTemplate(bulletList, new DataTemplate(CreateBulletItemView));

			component.Content = bulletList;
			return component;
		}

		private object CreateBulletItemView()
		{
			var row = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};

			var bullet = new Label
			{
				Text = AppResources.Bullet,
				Style = (Style)FindResource("BodyRegularStyle")
			};
			row.Children.Add(bullet);

			var itemText = new DefaultBranelinLabel();
			itemText.SetBinding(Label.TextProperty, new Binding(nameof(NumberedListItem.Value), converter: (IValueConverter)FindResource("StringToMarkdownConverter")));
			itemText.Style = (Style)FindResource("BodyRegularStyle");
			itemText.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
			row.Children.Add(itemText);

			return new ContentView
			{
				Content = row
			};
		}
	}
}
