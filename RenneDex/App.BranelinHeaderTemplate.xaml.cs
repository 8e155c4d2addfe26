/*
 * Builds a header-plus-content layout in code for use as a control template. The root is a two-row
 * grid: the top row holds a three-column header bar with a back button, a centered title made of
 * an optional image and a label, and a menu button, and the bottom row hosts a ContentPresenter.
 * Each named part is registered in a name scope attached to the root grid, and its StyleId is set
 * to the same name when none was given. The back button, title stack, image, label and menu button
 * all start hidden, and nothing here makes them visible.
 */
namespace RenneDex
{
    using RenneDex.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        #region Methods

        /// <summary>
        /// Builds a fresh tree on each call, so each templated page gets its own named parts. The
        /// "view_background" and "PageTitle" resources must exist and hold a Color and a Style, or
        /// the lookups and casts throw.
        /// </summary>
        internal View CreateBranelinHeaderTemplate()
        {
            // The negative top margin pulls the whole layout up by 5 units.
            var branelinHeaderGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0d,
                Margin = new Thickness(0d, -5d, 0d, 0d)
            };

            // The scope is attached to the root grid, so FindByName on the template root resolves
            // the registered part names.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(branelinHeaderGrid, nameScope);
            RegisterTemplateName(nameScope, branelinHeaderGrid, "BranelinHeaderGrid");

            // The Auto row takes the header's height, and the star row gives all remaining space
            // to the content.
            branelinHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            branelinHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var branelinHeader = new Grid
            {
                BackgroundColor = (Color)this.Resources["view_background"],
                ColumnSpacing = 15d,
                Padding = new Thickness(10d, 10d, 10d, 5d),
                MinimumHeightRequest = 32d
            };
            Grid.SetRow(branelinHeader, 0);
            RegisterTemplateName(nameScope, branelinHeader, "BranelinHeader");

            // Both side columns have the same fixed 32-unit width as the buttons, so the middle
            // column stays centered even when only one button is shown.
            branelinHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32d) });
            branelinHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            branelinHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32d) });

            var backButton = new SVGControl
            {
                AutomationId = "Back",
                Padding = new Thickness(0d),
                Margin = new Thickness(0d),
                HeightRequest = 32d,
                WidthRequest = 32d,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            Grid.SetColumn(backButton, 0);
            RegisterTemplateName(nameScope, backButton, "BackButton");
            branelinHeader.Children.Add(backButton);

            // Shares column 1 with the title stack but is not registered, so it cannot be found by
            // name.
            var spacer = new BoxView
            {
                BackgroundColor = Color.Transparent,
                MinimumHeightRequest = 32d,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0d)
            };
            Grid.SetColumn(spacer, 1);
            branelinHeader.Children.Add(spacer);

            // Lays out the image to the left of the title with 5 units between them. Hiding this
            // stack hides both children regardless of their own visibility.
            var pageTitleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 5d,
                Margin = new Thickness(0d, 3d, 0d, 3d),
                IsVisible = false
            };
            Grid.SetColumn(pageTitleStack, 1);
            RegisterTemplateName(nameScope, pageTitleStack, "PageTitleStack");

            var centerImage = new SVGControl
            {
                IsVisible = false,
                WidthRequest = 30d,
                HeightRequest = 30d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            RegisterTemplateName(nameScope, centerImage, "CenterImage");
            pageTitleStack.Children.Add(centerImage);

            // Properties set directly here take precedence over matching setters in the assigned
            // style.
            var pageTitle = new DefaultBranelinLabel
            {
                Text = "",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0d),
                Style = (Style)this.Resources["PageTitle"],
                IsVisible = false
            };
            RegisterTemplateName(nameScope, pageTitle, "PageTitle");
            pageTitleStack.Children.Add(pageTitle);

            branelinHeader.Children.Add(pageTitleStack);

            var menuButton = new SVGControl
            {
                Padding = new Thickness(0d),
                Margin = new Thickness(0d),
                HeightRequest = 32d,
                WidthRequest = 32d,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            Grid.SetColumn(menuButton, 2);
            RegisterTemplateName(nameScope, menuButton, "MenuButton");
            branelinHeader.Children.Add(menuButton);

            branelinHeaderGrid.Children.Add(branelinHeader);

            var contentStack = new StackLayout
            {
                BackgroundColor = (Color)this.Resources["view_background"]
            };
            // Column 0 is already the default. The row setting places the content under the
            // header.
            Grid.SetColumn(contentStack, 0);
            Grid.SetRow(contentStack, 1);

            // Shows the templated page's content in the lower row.
            contentStack.Children.Add(new ContentPresenter
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });

            branelinHeaderGrid.Children.Add(contentStack);

            return branelinHeaderGrid;
        }

        /// <summary>
        /// RegisterName throws if the name is already registered in the scope, so every name passed
        /// here must be distinct. A StyleId that is already set is kept.
        /// </summary>
        private static void RegisterTemplateName(INameScope nameScope, Element element, string name)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        #endregion
    }
}
