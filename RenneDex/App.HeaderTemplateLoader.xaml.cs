/*
 * Builds in code the header layout that a data template returns. An outer two-row grid has an
 * auto-sized top row holding a three-column header bar, with a back button area, a centred title
 * stack and an empty column. Its star-sized bottom row holds a ContentPresenter for the page
 * content. The named elements are registered in a name scope attached to the outer grid, and the
 * back button, title stack and centre image all start hidden. Resource lookups go through
 * Application.Current, so the keys used must already be loaded when the template is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenneDex
{
	public partial class App
	{
		private sealed partial class HeaderTemplate
		{
			internal object LoadDataTemplate()
			{
				// Local helper for resource lookups; the casts below throw if a stored value has a
				// different type.
				object Resource(string key) => Application.Current.Resources[key];

				var headerGrid = new Grid();
				var header = new Grid();
				var backButtonLayout = new RelativeLayout();
				var backButton = new global::RenneDex.Controls.SVGControl();
				var pageTitleStack = new StackLayout();
				var centerImage = new global::RenneDex.Controls.SVGControl();
				var pageTitle = new global::RenneDex.Controls.DefaultBranelinLabel();
				var contentStack = new StackLayout();
				var contentPresenter = new ContentPresenter();

				// Attaching the scope to the root grid makes the names registered below resolve
				// within this template instance.
				var nameScope = new NameScope();
				NameScope.SetNameScope(headerGrid, nameScope);

				// Registers the element under the given name and copies that name into StyleId
				// only when no StyleId is already set.
				void Register(Element element, string name)
				{
					((INameScope)nameScope).RegisterName(name, element);
					if (element.StyleId == null)
					{
						element.StyleId = name;
					}
				}

				Register(headerGrid, "BranelinHeaderGrid");
				Register(header, "BranelinHeader");
				Register(backButtonLayout, "BackButtonRelativeLayout");
				Register(backButton, "BackButton");
				Register(pageTitleStack, "PageTitleStack");
				Register(centerImage, "CenterImage");
				Register(pageTitle, "PageTitle");

				headerGrid.VerticalOptions = LayoutOptions.FillAndExpand;
				headerGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
				headerGrid.ColumnSpacing = 0.0;
				headerGrid.RowSpacing = 0.0;
				// Row 0 sizes to the header bar and row 1 takes all remaining height for the page
				// content.
				headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				Grid.SetRow(header, 0);
				header.BackgroundColor = (Color)Resource("onboarding_gray_bg");
				// Widths of 1*, 2* and 1* give the title column half the bar, for example 100, 200
				// and 100 on a 400-wide header.
				header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				Grid.SetColumn(backButtonLayout, 0);
				backButtonLayout.Padding = new Thickness(0.0);
				backButtonLayout.HeightRequest = (double)Resource("NavHeaderHeightBlackText");
				// The back button area and the button both start hidden and stay so until their
				// visibility is turned on.
				backButtonLayout.IsVisible = false;

				backButton.AutomationId = "Back";
				// The button is pinned to the parent's position and stretched to its height; no
				// width constraint is set.
				RelativeLayout.SetXConstraint(backButton, Constraint.RelativeToParent(parent => parent.X));
				RelativeLayout.SetYConstraint(backButton, Constraint.RelativeToParent(parent => parent.Y));
				RelativeLayout.SetHeightConstraint(backButton, Constraint.RelativeToParent(parent => parent.Height));
				backButton.IsVisible = false;
				// A Thickness of two values means 0 left and right and 20 above and below.
				backButton.Margin = new Thickness(0.0, 20.0);
				((System.Collections.Generic.ICollection<View>)backButtonLayout.Children).Add(backButton);
				header.Children.Add(backButtonLayout);

				Grid.SetColumn(pageTitleStack, 1);
				pageTitleStack.Orientation = StackOrientation.Horizontal;
				pageTitleStack.HorizontalOptions = LayoutOptions.CenterAndExpand;
				pageTitleStack.VerticalOptions = LayoutOptions.CenterAndExpand;
				pageTitleStack.Spacing = 0.0;
				pageTitleStack.HeightRequest = (double)Resource("NavHeaderHeightBlackText");
				// The whole title stack starts hidden, so the title text and centre image appear
				// only once it is made visible.
				pageTitleStack.IsVisible = false;

				centerImage.IsVisible = false;
				centerImage.WidthRequest = 30.0;
				centerImage.HeightRequest = 30.0;
				pageTitleStack.Children.Add(centerImage);

				pageTitle.Text = "";
				pageTitle.HorizontalOptions = LayoutOptions.CenterAndExpand;
				pageTitle.VerticalOptions = LayoutOptions.CenterAndExpand;
				pageTitle.HorizontalTextAlignment = TextAlignment.Center;
				pageTitle.VerticalTextAlignment = TextAlignment.Center;
				pageTitle.Style = (Style)Resource("TitleStyleBlackText");
				pageTitleStack.Children.Add(pageTitle);
				header.Children.Add(pageTitleStack);
				headerGrid.Children.Add(header);

				// The outer grid defines no columns, so column 0 is its single implicit column and
				// the content stack fills the full width of row 1.
				Grid.SetColumn(contentStack, 0);
				Grid.SetRow(contentStack, 1);
				contentPresenter.VerticalOptions = LayoutOptions.FillAndExpand;
				contentPresenter.HorizontalOptions = LayoutOptions.FillAndExpand;
				contentStack.Children.Add(contentPresenter);
				headerGrid.Children.Add(contentStack);

				return headerGrid;
			}
		}
	}
}
