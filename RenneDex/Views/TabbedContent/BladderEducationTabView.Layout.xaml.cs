/*
 * Builds the bladder education tab in code. It stacks a training tip, current and next course
 * cards, completion messages, a resource list and a quick tip inside a scroll view, each shown or
 * hidden by a view model binding. The resource list's DataTemplate hands its LoadTemplate to
 * ResourceTemplateLoader, which calls back into LoadDataTemplate to build one card per item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using RenneDex.Controls;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.ViewModels.TabbedContent;

namespace RenneDex.Views.TabbedContent
{
    public partial class BladderEducationTabView : ContentView
    {
        /// <summary>
        /// FindStaticResource checks this view's Resources first, then the application's dictionary
        /// through its indexer, which throws on a missing key. The Title and Hyperlink styles and
        /// the converter are added before any element looks them up. The resources section shows
        /// only while Resources is non-empty, and the completion messages follow
        /// AllCoursesComplete. The next-course card is always disabled and gets no tap command.
        /// </summary>
        private void InitializeComponent()
        {
            object FindStaticResource(string key)
            {
                if (Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            var titleStyle = new Style(typeof(Label));
            titleStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "BoldFont" });
            titleStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 22d });
            titleStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            Resources.Add("Title", titleStyle);

            var hyperlinkStyle = new Style(typeof(Label));
            hyperlinkStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindStaticResource("SystemBlueB400") });
            hyperlinkStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
            hyperlinkStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "RegularFont" });
            hyperlinkStyle.Setters.Add(new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.Underline });
            hyperlinkStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("Hyperlink", hyperlinkStyle);

            Resources.Add("IsListNotNullOrEmptyConverter", new IsListNotNullOrEmptyConverter());

            var scrollView = new BranelinScrollView();

            var contentStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10)
            };

            var trainingTipFrame = new Frame
            {
                BorderColor = Color.Transparent,
                HasShadow = false,
                BackgroundColor = (Color)FindStaticResource("SystemBlueB50"),
                Padding = new Thickness(8, 16, 16, 16)
            };
            trainingTipFrame.SetBinding(VisualElement.IsVisibleProperty, "TrainingTipVisible");

            var trainingTipGrid = new Grid { Padding = new Thickness(0) };
            trainingTipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
            trainingTipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.8, GridUnitType.Star) });

            var infoIcon = new SVGControl
            {
                Margin = new Thickness(8, -8, 8, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(infoIcon, 0);
            infoIcon.SvgImageSource = "RenneDex.Graphics.Icon_Info.svg";
            trainingTipGrid.Children.Add(infoIcon);

            var trainingTipStack = new StackLayout();
            Grid.SetColumn(trainingTipStack, 1);

            var trainingTipBodyLabel = new DefaultBranelinLabel();
            trainingTipBodyLabel.SetBinding(Label.TextProperty, new Binding("TrainingTipBody", converter: (IValueConverter)FindStaticResource("StringToMarkdownConverter")));
            trainingTipBodyLabel.Style = (Style)FindStaticResource("BodyRegularStyle");
            trainingTipBodyLabel.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
            trainingTipBodyLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            trainingTipBodyLabel.VerticalOptions = LayoutOptions.Start;
            trainingTipStack.Children.Add(trainingTipBodyLabel);

            var trainingLinkLabel = new Label
            {
                Text = AppResources.Bladder_Education_TrainingPrompt_Link,
                TextColor = (Color)FindStaticResource("SystemBlueB400"),
                Padding = new Thickness(0, 15, 0, 0)
            };
            var trainingTap = new TapGestureRecognizer();
            trainingTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoToTrainingCommand");
            trainingLinkLabel.GestureRecognizers.Add(trainingTap);
            trainingTipStack.Children.Add(trainingLinkLabel);

            trainingTipGrid.Children.Add(trainingTipStack);
            trainingTipFrame.Content = trainingTipGrid;
            contentStack.Children.Add(trainingTipFrame);

            var coursesLabel = new Label
            {
                Style = (Style)FindStaticResource("Title"),
                Padding = new Thickness(0, 20, 0, 0),
                Text = AppResources.Bladder_Education_Courses
            };
            contentStack.Children.Add(coursesLabel);

            var currentCourseCard = new EducationCardView();
            currentCourseCard.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(2, 0, 2, -5));
            currentCourseCard.SetBinding(VisualElement.IsVisibleProperty, "CurrentCourseVisible");
            currentCourseCard.SetBinding(EducationCardView.StateTextProperty, "CurrentCourseState");
            currentCourseCard.SetBinding(EducationCardView.TitleTextProperty, "CurrentCourseTitle");
            currentCourseCard.SetBinding(EducationCardView.DescriptionTextProperty, "CurrentCourseDescription");
            currentCourseCard.SetBinding(EducationCardView.SvgProperty, "CurrentCourseImageSvg");
            currentCourseCard.SetBinding(EducationCardView.TappedCommandProperty, "LaunchCourseCommand");
            currentCourseCard.SetBinding(EducationCardView.TappedCommandParameterProperty, "CurrentCourseId");
            contentStack.Children.Add(currentCourseCard);

            var nextCourseCard = new EducationCardView();
            nextCourseCard.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(2, 0, 2, 0));
            nextCourseCard.SetBinding(VisualElement.IsVisibleProperty, "NextCourseVisible");
            nextCourseCard.SetBinding(EducationCardView.StateTextProperty, "NextCourseState");
            nextCourseCard.SetBinding(EducationCardView.TitleTextProperty, "NextCourseTitle");
            nextCourseCard.SetBinding(EducationCardView.DescriptionTextProperty, "NextCourseDescription");
            nextCourseCard.SetBinding(EducationCardView.SvgProperty, "NextCourseImageSvg");
            nextCourseCard.SetValue(EducationCardView.DisabledProperty, true);
            contentStack.Children.Add(nextCourseCard);

            var congratsIcon = new SVGControl
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 56d,
                HeightRequest = 57d
            };
            congratsIcon.SetBinding(VisualElement.IsVisibleProperty, "AllCoursesComplete");
            congratsIcon.SvgImageSource = "RenneDex.Graphics.congrats.svg";
            contentStack.Children.Add(congratsIcon);

            var youDidItLabel = new DefaultBranelinLabel { Text = AppResources.Bladder_Education_YouDidIt };
            youDidItLabel.SetBinding(VisualElement.IsVisibleProperty, "AllCoursesComplete");
            youDidItLabel.HorizontalTextAlignment = TextAlignment.Center;
            youDidItLabel.VerticalOptions = LayoutOptions.Center;
            youDidItLabel.Style = (Style)FindStaticResource("HeaderBoldLabelN9");
            youDidItLabel.FontSize = 22d;
            youDidItLabel.Margin = new Thickness(10);
            contentStack.Children.Add(youDidItLabel);

            var allCoursesCompleteLabel = new DefaultBranelinLabel();
            allCoursesCompleteLabel.SetBinding(VisualElement.IsVisibleProperty, "AllCoursesComplete");
            allCoursesCompleteLabel.HorizontalTextAlignment = TextAlignment.Center;
            allCoursesCompleteLabel.HorizontalOptions = LayoutOptions.Center;
            allCoursesCompleteLabel.Text = AppResources.Bladder_Education_AllCoursesComplete;
            allCoursesCompleteLabel.LineHeight = 1.3;
            allCoursesCompleteLabel.FontSize = 16d;
            allCoursesCompleteLabel.Style = (Style)FindStaticResource("RegistrationLabel");
            allCoursesCompleteLabel.Margin = new Thickness(5, 0, 5, 10);
            contentStack.Children.Add(allCoursesCompleteLabel);

            var viewCompletedLabel = new Label
            {
                Style = (Style)FindStaticResource("Hyperlink"),
                Margin = new Thickness(10, 5, 10, 30)
            };
            viewCompletedLabel.SetBinding(VisualElement.IsVisibleProperty, "AnyCoursesComplete");
            viewCompletedLabel.Text = AppResources.Bladder_Education_ViewCompleted;
            var viewCompletedTap = new TapGestureRecognizer();
            viewCompletedTap.SetBinding(TapGestureRecognizer.CommandProperty, "CompletedCoursesCommand");
            viewCompletedLabel.GestureRecognizers.Add(viewCompletedTap);
            contentStack.Children.Add(viewCompletedLabel);

            var resourcesSection = new StackLayout();
            resourcesSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("Resources", converter: (IValueConverter)FindStaticResource("IsListNotNullOrEmptyConverter")));

            var resourcesHeader = new Label
            {
                Style = (Style)FindStaticResource("HeadlineBoldStyle"),
                Text = "Resources"
            };
            resourcesSection.Children.Add(resourcesHeader);

            var resourceList = new StackLayout { Orientation = StackOrientation.Vertical };
            resourceList.SetBinding(BindableLayout.ItemsSourceProperty, "Resources");
            resourceList.Spacing = 20d;

            var resourceTemplate = new DataTemplate();
            var resourceTemplateLoader = new ResourceTemplateLoader
            {
                parentValues = new object[] { resourceTemplate, resourceList, resourcesSection, contentStack, scrollView, this },
                root = this
            };
            ((IDataTemplate)resourceTemplate).LoadTemplate = resourceTemplateLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(resourceList, resourceTemplate);
            resourcesSection.Children.Add(resourceList);
            contentStack.Children.Add(resourcesSection);

            var quickTipLabel = new Label { Style = (Style)FindStaticResource("Title") };
            quickTipLabel.SetBinding(VisualElement.IsVisibleProperty, "TipVisible");
            quickTipLabel.Padding = new Thickness(0, 30, 0, 10);
            quickTipLabel.Text = AppResources.Bladder_Education_QuickTip;
            contentStack.Children.Add(quickTipLabel);

            var tipCard = new EducationTipCardView();
            tipCard.SetBinding(EducationTipCardView.TitleTextProperty, "TipTitle");
            tipCard.SetBinding(VisualElement.IsVisibleProperty, "TipVisible");
            tipCard.SetBinding(EducationTipCardView.DescriptionTextProperty, "TipDescription");
            contentStack.Children.Add(tipCard);

            var exploreTipsLabel = new Label { Style = (Style)FindStaticResource("Hyperlink") };
            exploreTipsLabel.SetBinding(VisualElement.IsVisibleProperty, "TipVisible");
            exploreTipsLabel.Margin = new Thickness(10, 5, 10, 30);
            exploreTipsLabel.Text = AppResources.Bladder_Education_ExploreTips;
            var exploreTipsTap = new TapGestureRecognizer();
            exploreTipsTap.SetBinding(TapGestureRecognizer.CommandProperty, "ExploreAllTipsCommand");
            exploreTipsLabel.GestureRecognizers.Add(exploreTipsTap);
            contentStack.Children.Add(exploreTipsLabel);

            scrollView.ScrollableContent.Add(contentStack);
            Content = scrollView;
        }

        // Loads the resource card template (the loader XAML compilation makes for a DataTemplate).
        class ResourceTemplateLoader
        {
            public object[] parentValues;
            public BladderEducationTabView root;

            /// <summary>
            /// Assigned as the DataTemplate's LoadTemplate, so the bindable layout calls it for
            /// each item in Resources, and each call builds a fresh layout.
            /// </summary>
            public object LoadDataTemplate() => root.LoadDataTemplate();
        }

        /// <summary>
        /// Builds one resource card: an optional top spacer, then a relative layout holding the
        /// tappable card with a "new" banner over its top-right corner. Item fields bind to the
        /// list item, and only the tap command reaches the view model.
        /// </summary>
        private Layout<View> LoadDataTemplate()
        {
            // Finds the nearest ancestor whose BindingContext is a BladderEducationTabViewModel,
            // because each card's own context is the list item.
            var viewModelSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BladderEducationTabViewModel));

            var topSpacer = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                HeightRequest = 20,
                Padding = new Thickness(0),
            };
            // The spacer appears only for new items, leaving room for the banner that sits 20
            // units above the card.
            topSpacer.SetBinding(VisualElement.IsVisibleProperty, "IsNew");

            var stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                    topSpacer
                }
            };

            var tapGesture = new TapGestureRecognizer();
            // The command comes from the view model and the parameter from the item's
            // ResourceKind, so one command serves every card.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewResourceCommand", source: viewModelSource));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ResourceKind");

            var resourceIcon = new SVGControl
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            resourceIcon.SetBinding(SVGControl.SVGImageProperty, "SvgResource");

            var resourceLabel = new Label()
            {
                Style = (Style)(Application.Current.Resources["BodyRegularStyle"]),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
            };
            resourceLabel.SetBinding(Label.TextProperty, "Text");

            var rightArrow = new SVGControl
            {
                StyleId = "RightArrow",
                SvgImageSource = "RenneDex.Graphics.arrow_right.svg",
            };

            var grid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnDefinitions = {
                    new ColumnDefinition()
                    {
                        // A nine-to-one split gives 90% of the width to the icon and label and 10%
                        // to the arrow.
                        Width = new GridLength(9, GridUnitType.Star)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };
            grid.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Frame()
                    {
                        HasShadow = false,
                        WidthRequest = 55,
                        HeightRequest = 55,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        Content = resourceIcon
                    },
                    resourceLabel
                }
            }, 0, 0);
            grid.Children.Add(rightArrow, 1, 0);

            // The recognizer is on the whole card frame, so a tap anywhere on the card fires the
            // command.
            var resourceCard = new Frame
            {
                BackgroundColor = Color.White,
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(12),
                HeightRequest = 60,
                GestureRecognizers = {
                    tapGesture
                },
                Content = grid
            };

            var newBanner = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["BranelinMossM300"],
                HasShadow = false,
                HeightRequest = 40,
                Padding = new Thickness(10, 0),
                Margin = new Thickness(0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Children =
                    {
                        new Frame
                        {
                            HasShadow = false,
                            WidthRequest = 25,
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            BackgroundColor = Color.Transparent,
                            Content = new SVGControl
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,
                                SvgImageSource = "RenneDex.Graphics.megaphone.svg"
                            }
                        },
                        new Label()
                        {
                            Text = AppResources.Bladder_New,
                            Style = (Style)(Application.Current.Resources["BodyRegularStyle"]),
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.End,
                        }
                    }
                }
            };
            newBanner.SetBinding(VisualElement.IsVisibleProperty, "IsNew");

            var relativeLayout = new RelativeLayout();
            ((System.Collections.Generic.ICollection<View>)relativeLayout.Children).Add(resourceCard);
            // The card has no constraints and sits at the origin. The banner starts 100 units left
            // of the parent's right edge and 20 units above its top, so a 360-wide parent puts it
            // at x = 260.
            relativeLayout.Children.Add(newBanner,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width - 100),
                yConstraint: Constraint.Constant(-20));
            stackLayout.Children.Add(relativeLayout);

            // Each card root gets its own name scope holding RightArrow, so the arrow is found by
            // name within its own card.
            var nameScope = new NameScope();
            NameScope.SetNameScope(stackLayout, nameScope);
            ((INameScope)nameScope).RegisterName("RightArrow", rightArrow);

            return stackLayout;
        }
    }
}
