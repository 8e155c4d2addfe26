/*
 * Builds the trivia page in code: MainGrid stacks the picture and timer, a thin progress bar, one
 * of two answer layouts and the Stop/Next controls. Visibility, text, commands and layout are
 * bound by path to the binding context, so the view model decides which layout shows and where
 * each button sits.
 */
using System;
using System.Collections.Generic;
using RenneDex.Controls;
using RenneDex.Views.Training.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    public partial class TriviaView : ContentPage
    {
        /// <summary>
        /// These fields are assigned only inside InitializeComponent, so they stay null until it
        /// has run.
        /// </summary>
        private Grid MainGrid, TimerGrid, FourQTview, FourQtQuestionGrid, ThreeQTview, ThreeQtQuestionGrid;
        private SVGControl ExerciseSvg;
        private Image Thumbnail;
        private DefaultBranelinLabel Timer;
        private BoxView Progress;
        private DefaultBranelinButton FourQtButton1, FourQtButton2, FourQtButton3, FourQtButton4, ThreeQtButton1, ThreeQtButton2, ThreeQtButton3, ThreeQtButton4;

        /// <summary>
        /// The TriviaMathButton style is added to page Resources, so FindStaticResource finds it
        /// there before any application-level key of the same name.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid();
            MainGrid = new Grid();
            TimerGrid = new Grid();
            ExerciseSvg = new SVGControl();
            Thumbnail = new Image();
            Timer = new DefaultBranelinLabel();
            Progress = new BoxView();
            FourQTview = new Grid();
            FourQtQuestionGrid = new Grid();
            FourQtButton1 = new DefaultBranelinButton();
            FourQtButton2 = new DefaultBranelinButton();
            FourQtButton3 = new DefaultBranelinButton();
            FourQtButton4 = new DefaultBranelinButton();
            ThreeQTview = new Grid();
            ThreeQtQuestionGrid = new Grid();
            ThreeQtButton1 = new DefaultBranelinButton();
            ThreeQtButton2 = new DefaultBranelinButton();
            ThreeQtButton3 = new DefaultBranelinButton();
            ThreeQtButton4 = new DefaultBranelinButton();

            NavigationPage.SetHasNavigationBar(this, false);
            ControlTemplate = (ControlTemplate)FindStaticResource("MainPageTemplate");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = (Color)FindStaticResource("view_background");

            var triviaMathButton = new Style(typeof(DefaultBranelinButton))
            {
                BasedOn = (Style)FindStaticResource("PrimaryButton")
            };
            triviaMathButton.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = "RegularFont" });
            triviaMathButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 35d });
            triviaMathButton.Setters.Add(new Setter { Property = Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Button.UseDefaultShadowProperty, Value = true });
            Resources.Add("TriviaMathButton", triviaMathButton);

            MainGrid.AutomationId = "MainGrid";
            MainGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowGamePlay");
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Exercise picture and timer
            TimerGrid.AutomationId = "TimerGrid";
            Grid.SetRow(TimerGrid, 0);
            TimerGrid.VerticalOptions = LayoutOptions.StartAndExpand;
            TimerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            TimerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            Grid.SetColumn(ExerciseSvg, 0);
            ExerciseSvg.SetBinding(VisualElement.IsVisibleProperty, "ShowSvg");
            ExerciseSvg.HorizontalOptions = LayoutOptions.FillAndExpand;
            ExerciseSvg.VerticalOptions = LayoutOptions.FillAndExpand;
            TimerGrid.Children.Add(ExerciseSvg);

            Thumbnail.AutomationId = "Thumbnail";
            Grid.SetColumn(Thumbnail, 0);
            Thumbnail.SetBinding(VisualElement.IsVisibleProperty, "ShowPng");
            Thumbnail.HorizontalOptions = LayoutOptions.FillAndExpand;
            Thumbnail.VerticalOptions = LayoutOptions.FillAndExpand;
            Thumbnail.SetBinding(Image.SourceProperty, "Thumbnail");
            TimerGrid.Children.Add(Thumbnail);

            Grid.SetColumn(Timer, 1);
            Timer.SetBinding(Label.TextProperty, "TimerText");
            Timer.Style = (Style)FindStaticResource("TimerText");
            Timer.HorizontalOptions = LayoutOptions.FillAndExpand;
            Timer.VerticalOptions = LayoutOptions.FillAndExpand;
            TimerGrid.Children.Add(Timer);

            MainGrid.Children.Add(TimerGrid);

            Progress.AutomationId = "Progress";
            Grid.SetRow(Progress, 1);
            Progress.Margin = new Thickness(0, 0, 0, 5);
            Progress.BackgroundColor = (Color)FindStaticResource("branelin_green");
            Progress.HorizontalOptions = LayoutOptions.Center;
            Progress.HeightRequest = 1;
            Progress.SetBinding(VisualElement.WidthRequestProperty, "ProgressWidth");
            MainGrid.Children.Add(Progress);

            // Four answer layout
            FourQTview.AutomationId = "FourQTView";
            Grid.SetRow(FourQTview, 2);
            FourQTview.SetBinding(VisualElement.IsVisibleProperty, "IsFourQt");

            var fourQtContent = new Grid { VerticalOptions = LayoutOptions.StartAndExpand };

            FourQtQuestionGrid.AutomationId = "FourQTQuestionGrid";
            FourQtQuestionGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowQuestion");
            FourQtQuestionGrid.Margin = new Thickness(20, 5, 20, 0);
            fourQtContent.Children.Add(FourQtQuestionGrid);

            var fourQtAnswers = new Grid();
            fourQtAnswers.SetBinding(VisualElement.IsVisibleProperty, "ShowAnswers");
            SetUpFourQtButton(FourQtButton1, 1);
            fourQtAnswers.Children.Add(FourQtButton1);
            SetUpFourQtButton(FourQtButton2, 2);
            fourQtAnswers.Children.Add(FourQtButton2);
            SetUpFourQtButton(FourQtButton3, 3);
            fourQtAnswers.Children.Add(FourQtButton3);
            SetUpFourQtButton(FourQtButton4, 4);
            fourQtAnswers.Children.Add(FourQtButton4);
            fourQtContent.Children.Add(fourQtAnswers);

            FourQTview.Children.Add(fourQtContent);
            MainGrid.Children.Add(FourQTview);

            // Three answer layout
            ThreeQTview.AutomationId = "ThreeQTView";
            Grid.SetRow(ThreeQTview, 2);
            ThreeQTview.SetBinding(VisualElement.IsVisibleProperty, "IsThreeQt");
            ThreeQTview.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ThreeQTview.RowDefinitions.Add(new RowDefinition());
            ThreeQTview.RowDefinitions.Add(new RowDefinition());
            ThreeQTview.RowDefinitions.Add(new RowDefinition());

            Grid.SetRow(ThreeQtQuestionGrid, 0);
            ThreeQtQuestionGrid.AutomationId = "ThreeQTQuestion";
            Grid.SetColumnSpan(ThreeQtQuestionGrid, 2);
            ThreeQTview.Children.Add(ThreeQtQuestionGrid);

            SetUpThreeQtButton(ThreeQtButton1, 1);
            ThreeQTview.Children.Add(ThreeQtButton1);
            SetUpThreeQtButton(ThreeQtButton2, 2);
            ThreeQTview.Children.Add(ThreeQtButton2);
            SetUpThreeQtButton(ThreeQtButton3, 3);
            ThreeQTview.Children.Add(ThreeQtButton3);
            SetUpThreeQtButton(ThreeQtButton4, 4);
            ThreeQTview.Children.Add(ThreeQtButton4);

            MainGrid.Children.Add(ThreeQTview);

            // Stop / next controls
            var exerciseControls = new InGameExerciseControlsView { AutomationId = "StopNextGrid" };
            Grid.SetRow(exerciseControls, 3);
            exerciseControls.SetBinding(InGameExerciseControlsView.OnNextProperty, "NextCommand");
            exerciseControls.SetBinding(InGameExerciseControlsView.OnStopProperty, "StopCommand");
            exerciseControls.SetBinding(InGameExerciseControlsView.IsNextVisibleProperty, "NextVisible");
            exerciseControls.SetBinding(InGameExerciseControlsView.IsNextEnabledProperty, "EnableNext");
            MainGrid.Children.Add(exerciseControls);

            rootGrid.Children.Add(MainGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// Paths come from the number: for 2 they are Button2Text, Button2Command … Button2Row and
        /// FourQtButton2Margin; the answer grid defines no rows, so the bound Row places each
        /// button.
        /// </summary>
        private static void SetUpFourQtButton(DefaultBranelinButton button, int number)
        {
            var prefix = "Button" + number;
            button.AutomationId = "FourQTButton" + number;
            button.SetBinding(Button.TextProperty, prefix + "Text");
            button.SetBinding(Button.CommandProperty, prefix + "Command");
            button.SetValue(DefaultBranelinButton.MultiLineProperty, true);
            button.SetBinding(VisualElement.IsVisibleProperty, prefix + "Visible");
            button.SetBinding(VisualElement.IsEnabledProperty, prefix + "Enabled");
            button.SetBinding(VisualElement.StyleProperty, prefix + "Style");
            button.HeightRequest = 100;
            button.SetBinding(Grid.RowProperty, prefix + "Row");
            button.SetBinding(View.MarginProperty, "FourQt" + prefix + "Margin");
        }

        /// <summary>
        /// Same pattern as SetUpFourQtButton, but it also binds Column and ColSpan and uses a fixed
        /// margin.
        /// </summary>
        private static void SetUpThreeQtButton(DefaultBranelinButton button, int number)
        {
            var prefix = "Button" + number;
            button.AutomationId = "ThreeQTButton" + number;
            button.SetBinding(Button.TextProperty, prefix + "Text");
            button.SetBinding(Button.CommandProperty, prefix + "Command");
            button.SetBinding(VisualElement.IsVisibleProperty, prefix + "Visible");
            button.SetBinding(VisualElement.IsEnabledProperty, prefix + "Enabled");
            button.SetBinding(VisualElement.StyleProperty, prefix + "Style");
            button.MinimumHeightRequest = 60;
            button.VerticalOptions = LayoutOptions.FillAndExpand;
            button.SetBinding(Grid.RowProperty, prefix + "Row");
            button.SetBinding(Grid.ColumnProperty, prefix + "Column");
            button.SetBinding(Grid.ColumnSpanProperty, prefix + "ColSpan");
            button.Margin = new Thickness(10, 2, 10, 2);
        }

        /// <summary>
        /// Checks page Resources, then the application's (only when one exists); a missing key
        /// throws.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
