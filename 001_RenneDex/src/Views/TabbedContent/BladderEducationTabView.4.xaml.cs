using System;
using System.Collections.Generic;
using Autofac;
using RenneDex.Controls;
using RenneDex.Strings;
using RenneDex.ViewModels.TabbedContent;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.TabbedContent
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class BladderEducationTabView : ContentView
    {
        public BladderEducationTabView ()
        {
            BindingContext = App.Container.Resolve<BladderEducationTabViewModel> ();
            InitializeComponent ();

            this.UpdateResourceList (BladderResourceViewModel.Preload! );
        }

        void UpdateResourceList (List<ResourceContainer> lst)
        {
            lst.Sort ((lhs, rhs) => lhs.SortOrder.CompareTo (rhs.SortOrder));
            List<List<ResourceContainer>> chunkedList = new List<List<ResourceContainer>> ();
            int itemCount = 0;
            int count = lst.Count;
            while (itemCount < count)
            {
                if (itemCount + 5 <= count) {
                    chunkedList.Add (lst.GetRange (itemCount, 5));
                } else {
                    chunkedList.Add (lst.GetRange (itemCount, count - itemCount));
                    break;
                }
                itemCount += 5;
            }
            resourcesView!.ItemsSource = chunkedList;
        }

        private Layout<View> LoadDataTemplate()
        {
            var viewModelSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BladderEducationTabViewModel));

            var topSpacer = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                HeightRequest = 20,
                Padding = new Thickness(0),
            };
            topSpacer.SetBinding(VisualElement.IsVisibleProperty, "IsNew");

            var stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                    topSpacer
                }
            };

            var tapGesture = new TapGestureRecognizer();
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
            relativeLayout.Children.Add(resourceCard);
            relativeLayout.Children.Add(newBanner,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width - 100),
                yConstraint: Constraint.Constant(-20));
            stackLayout.Children.Add(relativeLayout);

            var nameScope = new NameScope();
            NameScope.SetNameScope(stackLayout, nameScope);
            ((INameScope)nameScope).RegisterName("RightArrow", rightArrow);

            return stackLayout;
        }
    }
}
