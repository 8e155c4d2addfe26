/*
 * Builds the balance assessment page in code: styles and converters go into page resources, then
 * intro and assessment grids whose visibility follows CurrentViewPhase.
 */
namespace RenneDex.Views
{
	using Xamarin.Forms;
	using RenneDex.ViewModels;
	using RenneDex.Strings;
	using RenneDex.Services;
	using RenneDex.Controls;
	using ProgressBar = Xamarin.Forms.ProgressBar;
	public partial class BalanceAssessmentView:ContentPage
	{
		private SVGControl ChecklistSvgControl, InfoIcon;
		private BranelinScrollView MainScrollView;
		private DatePicker ScoreDatePicker;

		private void InitializeComponent()
		{
			var appResources = Application.Current.Resources;
			var secondaryButtonStyle = (Style)appResources["SecondaryButtonN9"];
			var plumColor = (Color)appResources["BranelinPlumP50"];

			NavigationPage.SetHasNavigationBar(this, false);
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			BackgroundColor = (Color)appResources["view_background"];
			ControlTemplate = (ControlTemplate)appResources["MainPageTemplate"];

			var indicatedButtonStyle = new Style(typeof(Button)) { BasedOn = secondaryButtonStyle };
			indicatedButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = plumColor });
			Resources.Add("BalanceAssessmentIndicatedButtonStyle", indicatedButtonStyle);

			var continueButtonStyle = new Style(typeof(Button)) { BasedOn = secondaryButtonStyle };
			continueButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 230d });
			Resources.Add("BalanceAssessmentContinueButtonStyle", continueButtonStyle);

			var questionToButtonStyleConverter = new BalanceQuestionToButtonStyleConverter
			{
				NormalStyle = secondaryButtonStyle,
				AnswerIndicatedStyle = indicatedButtonStyle
			};
			Resources.Add("BalanceQuestionToButtonStyleConverter", questionToButtonStyleConverter);

			var answerBackgroundColorConverter = new BoolToColorConverter { TrueColor = plumColor };
			Resources.Add("BoolToAnswerBackgroundColorConverter", answerBackgroundColorConverter);

			var boolInverterConverter = new BoolInverterConverter();
			Resources.Add("BoolInverterConverter", boolInverterConverter);

			var stringHasTextToBoolConverter = new StringHasTextToBoolConverter();
			Resources.Add("StringHasTextToBoolConverter", stringHasTextToBoolConverter);

			var valueEqualsParameterToBoolConverter = new ValueEqualsParameterToBoolConverter();
			Resources.Add("ValueEqualsParameterToBoolConverter", valueEqualsParameterToBoolConverter);

			var rootGrid = new Grid { Margin = new Thickness(15, 0, 15, 15) };

			// Introduction phase
			var introGrid = new Grid();
			introGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentViewPhase", converter: valueEqualsParameterToBoolConverter, converterParameter: BalanceAssessmentViewModel.ViewPhase.Intro));
			introGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			introGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var introStack = new StackLayout();
			Grid.SetRow(introStack, 0);

			var iconStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 20, 0, 10)
			};
			ChecklistSvgControl = new SVGControl { HeightRequest = 125d };
			iconStack.Children.Add(ChecklistSvgControl);
			introStack.Children.Add(iconStack);

			var introHeaderLabel = new DefaultBranelinLabel
			{
				Text = AppResources.BalanceAssessment_Intro_Header,
				FontFamily = "HeaderBold",
				FontSize = 30d,
				Margin = new Thickness(0, 0, 0, 50),
				HorizontalOptions = LayoutOptions.Center
			};
			introStack.Children.Add(introHeaderLabel);

			var introBodyLabel = new DefaultBranelinLabel
			{
				Text = AppResources.BalanceAssessment_Intro_Body,
				FontSize = 20d,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				LineHeight = 1.3
			};
			introStack.Children.Add(introBodyLabel);
			introGrid.Children.Add(introStack);

			var introButtonGrid = new Grid { Margin = new Thickness(15, 0, 15, 15) };
			Grid.SetRow(introButtonGrid, 1);
			introButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			introButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			introButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var introContinueButton = new Button
			{
				Style = continueButtonStyle,
				Text = AppResources.Continue
			};
			Grid.SetColumn(introContinueButton, 1);
			introContinueButton.SetBinding(Button.CommandProperty, new Binding("ContinueCommand"));
			introButtonGrid.Children.Add(introContinueButton);
			introGrid.Children.Add(introButtonGrid);
			rootGrid.Children.Add(introGrid);

			// Assessment phase
			var assessmentGrid = new Grid();
			assessmentGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentViewPhase", converter: valueEqualsParameterToBoolConverter, converterParameter: BalanceAssessmentViewModel.ViewPhase.Assessment));
			assessmentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			assessmentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			assessmentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var progressBar = new ProgressBar
			{
				Margin = new Thickness(15, 10),
				ProgressColor = (Color)appResources["BranelinEmeraldE300"]
			};
			Grid.SetRow(progressBar, 0);
			progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("AssessmentProgress"));
			assessmentGrid.Children.Add(progressBar);

			MainScrollView = new BranelinScrollView();
			Grid.SetRow(MainScrollView, 1);

			var questionStack = new StackLayout { Margin = new Thickness(15, 0, 15, 0) };

			var questionLabel = new DefaultBranelinLabel
			{
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 20, 0, 0),
				FontSize = 20d,
				FontFamily = "BoldFont"
			};
			questionLabel.SetBinding(Label.TextProperty, new Binding("CurrentQuestion.QuestionText"));
			questionStack.Children.Add(questionLabel);

			var infoFrame = new Frame
			{
				BackgroundColor = (Color)appResources["SystemBlueB50"],
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HasShadow = false,
				CornerRadius = 5f,
				Padding = new Thickness(5),
				Margin = new Thickness(0, 20, 0, 0)
			};
			infoFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentQuestion.InfoCaptionText", converter: stringHasTextToBoolConverter));

			var infoGrid = new Grid();
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			InfoIcon = new SVGControl
			{
				AutomationId = "InfoIcon",
				Margin = new Thickness(6, 6, 10, 10),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				WidthRequest = 40d,
				HeightRequest = 40d
			};
			Grid.SetColumn(InfoIcon, 0);
			infoGrid.Children.Add(InfoIcon);

			var infoCaptionLabel = new DefaultBranelinLabel
			{
				FontSize = 18d,
				LineHeight = 1.4,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(0, 10, 20, 10)
			};
			Grid.SetColumn(infoCaptionLabel, 1);
			infoCaptionLabel.SetBinding(Label.TextProperty, new Binding("CurrentQuestion.InfoCaptionText"));
			infoCaptionLabel.SetValue(DefaultBranelinLabel.AutoSizeTextProperty, false);
			infoGrid.Children.Add(infoCaptionLabel);
			infoFrame.Content = infoGrid;
			questionStack.Children.Add(infoFrame);

			var answersLayout = new StackLayout
			{
				Margin = new Thickness(0, 25, 0, 0),
				Spacing = 15d,
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			answersLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentQuestion.HasMultiAnswers"));
			answersLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("CurrentQuestion.MultiAnswers"));

			var answerTemplate = AnswerItemTemplate;
			BindableLayout.SetItemTemplate(answersLayout, answerTemplate);
			questionStack.Children.Add(answersLayout);

			MainScrollView.ScrollableContent.Add(questionStack);
			assessmentGrid.Children.Add(MainScrollView);

			var yesNoGrid = new Grid { Margin = new Thickness(15, 0, 15, 15) };
			yesNoGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentQuestion.HasMultiAnswers", converter: boolInverterConverter));
			Grid.SetRow(yesNoGrid, 2);
			yesNoGrid.ColumnDefinitions.Add(new ColumnDefinition());
			yesNoGrid.ColumnDefinitions.Add(new ColumnDefinition());

			var yesButton = new Button { Text = AppResources.Yes };
			Grid.SetColumn(yesButton, 0);
			yesButton.SetBinding(Button.CommandProperty, new Binding("AnswerCommand"));
			yesButton.SetBinding(VisualElement.StyleProperty, new Binding("CurrentQuestion", converter: questionToButtonStyleConverter, converterParameter: true));
			yesButton.CommandParameter = true;
			yesNoGrid.Children.Add(yesButton);

			var noButton = new Button { Text = AppResources.No };
			Grid.SetColumn(noButton, 1);
			noButton.SetBinding(Button.CommandProperty, new Binding("AnswerCommand"));
			noButton.SetBinding(VisualElement.StyleProperty, new Binding("CurrentQuestion", converter: questionToButtonStyleConverter, converterParameter: false));
			noButton.CommandParameter = false;
			yesNoGrid.Children.Add(noButton);
			assessmentGrid.Children.Add(yesNoGrid);

			var multiAnswerButtonGrid = new Grid { Margin = new Thickness(15, 0, 15, 15) };
			Grid.SetRow(multiAnswerButtonGrid, 2);
			multiAnswerButtonGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentQuestion.HasMultiAnswers"));
			multiAnswerButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			multiAnswerButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			multiAnswerButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var multiAnswerContinueButton = new Button
			{
				Style = continueButtonStyle,
				Text = AppResources.Continue
			};
			Grid.SetColumn(multiAnswerContinueButton, 1);
			multiAnswerContinueButton.SetBinding(Button.CommandProperty, new Binding("MultiAnswerCommand"));
			multiAnswerContinueButton.CommandParameter = true;
			multiAnswerButtonGrid.Children.Add(multiAnswerContinueButton);
			assessmentGrid.Children.Add(multiAnswerButtonGrid);
			rootGrid.Children.Add(assessmentGrid);

			Content = rootGrid;
		}
	}
}
