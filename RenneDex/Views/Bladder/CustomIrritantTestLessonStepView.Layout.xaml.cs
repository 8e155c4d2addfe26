/*
 * Builds the custom bladder irritant knowledge-check step in code. InitializeComponent creates the
 * controls, registers each in the page's name scope and stores it in a field. It then adds color
 * and text converters to page resources and lays out a title, a question, seven radio answers, a
 * result card and a continue button. The button's text comes from IsAnswerSubmitted and
 * IsLastStep. Resources resolve from the page's own dictionary before the application's.
 */
using RenneDex.ViewModels.Bladder;
using RenneDex.Strings;
using Xamarin.Forms;
using BoolToColorConverter = RenneDex.Services.BoolToColorConverter;
using BoolToTextConverter = RenneDex.Services.BoolToTextConverter;
using CustomLessonStepButtonTextConverter = RenneDex.Services.CustomLessonStepButtonTextConverter;
using INameScope = Xamarin.Forms.Internals.INameScope;
using NameScope = Xamarin.Forms.Internals.NameScope;
using BranelinScrollView = RenneDex.Controls.BranelinScrollView;
using RadioButton = RenneDex.Controls.RadioButton;
using SVGControl = RenneDex.Controls.SVGControl;

namespace RenneDex.Views.Bladder
{
    public partial class CustomIrritantTestLessonStepView : BaseStepView
    {
        /// <summary>
        /// Set to this page itself, under the name it is registered with.
        /// </summary>
        private CustomIrritantTestLessonStepView BladderIrritantCustomLessonTestKnowledge;
        private BranelinScrollView ScrollView;
        private RadioButton Coffee, Tea, Alcohol, Soda, CarbonatedBeverages, ArtificialSweeteners, AllOfTheAbove;
        private Frame Card;
        private SVGControl CorrectIcon, IncorrectIcon;
        private BoxView ScrollToHere;

        /// <summary>
        /// Meant to run once per instance, since it adds fixed keys to Resources and fixed names to
        /// the page's name scope. Row 0 holds an empty ContentPresenter, the scroll view fills the
        /// star row 1, and the button grid sits in row 2.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid();
            var scrollView = new BranelinScrollView();
            var content = new StackLayout();
            var coffee = new RadioButton();
            var tea = new RadioButton();
            var alcohol = new RadioButton();
            var soda = new RadioButton();
            var carbonatedBeverages = new RadioButton();
            var artificialSweeteners = new RadioButton();
            var allOfTheAbove = new RadioButton();
            var card = new Frame();
            var correctIcon = new SVGControl();
            var incorrectIcon = new SVGControl();
            var scrollToHere = new BoxView();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "BladderIrritantCustomLessonTestKnowledge", this);
            RegisterElementName(nameScope, "ScrollView", scrollView);
            RegisterElementName(nameScope, "Coffee", coffee);
            RegisterElementName(nameScope, "Tea", tea);
            RegisterElementName(nameScope, "Alcohol", alcohol);
            RegisterElementName(nameScope, "Soda", soda);
            RegisterElementName(nameScope, "CarbonatedBeverages", carbonatedBeverages);
            RegisterElementName(nameScope, "ArtificialSweeteners", artificialSweeteners);
            RegisterElementName(nameScope, "AllOfTheAbove", allOfTheAbove);
            RegisterElementName(nameScope, "Card", card);
            RegisterElementName(nameScope, "CorrectIcon", correctIcon);
            RegisterElementName(nameScope, "IncorrectIcon", incorrectIcon);
            RegisterElementName(nameScope, "ScrollToHere", scrollToHere);

            BladderIrritantCustomLessonTestKnowledge = this;
            ScrollView = scrollView;
            Coffee = coffee;
            Tea = tea;
            Alcohol = alcohol;
            Soda = soda;
            CarbonatedBeverages = carbonatedBeverages;
            ArtificialSweeteners = artificialSweeteners;
            AllOfTheAbove = allOfTheAbove;
            Card = card;
            CorrectIcon = correctIcon;
            IncorrectIcon = incorrectIcon;
            ScrollToHere = scrollToHere;

            this.SetValue(NavigationPage.HasNavigationBarProperty, false);
            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var answerBackgroundConverter = new BoolToColorConverter
            {
                TrueColor = (Color)LookupStaticResource("BranelinPlumP50"),
                FalseColor = (Color)LookupStaticResource("view_background")
            };
            Resources.Add("BoolToAnswerBackgroundColorConverter", answerBackgroundConverter);

            var infoBackgroundConverter = new BoolToColorConverter
            {
                TrueColor = (Color)LookupStaticResource("BranelinMossM50"),
                FalseColor = (Color)LookupStaticResource("SystemDangerD50")
            };
            Resources.Add("BoolToInfoBackgroundColorConverter", infoBackgroundConverter);

            var infoBorderConverter = new BoolToColorConverter
            {
                TrueColor = (Color)LookupStaticResource("BranelinMossM300"),
                FalseColor = (Color)LookupStaticResource("SystemDangerD100")
            };
            Resources.Add("BoolToInfoBorderColorConverter", infoBorderConverter);

            var infoTitleConverter = new BoolToTextConverter
            {
                TrueText = AppResources.Bladder_CorrectExclamation,
                FalseText = AppResources.Bladder_NotQuiteExclamation
            };
            Resources.Add("InfoTitleBoolToTextConverter", infoTitleConverter);

            var infoDescriptionConverter = new BoolToTextConverter
            {
                TrueText = AppResources.BiLesson2TestKnowledge_CorrectDescription,
                FalseText = AppResources.BiLesson2TestKnowledge_IncorrectDescription
            };
            Resources.Add("InfoDescriptionBoolToTextConverter", infoDescriptionConverter);

            var buttonTextConverter = new CustomLessonStepButtonTextConverter
            {
                ContinueText = AppResources.Continue,
                SubmitText = AppResources.Submit,
                DoneText = AppResources.Done
            };
            Resources.Add("CtaCustomLessonStepButtonTextConverter", buttonTextConverter);

            rootGrid.AutomationId = "BiLesson2TestKnowledge";
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.Children.Add(new ContentPresenter());

            Grid.SetRow(scrollView, 1);
            content.Margin = new Thickness(15);

            var titleLabel = new Label
            {
                Text = AppResources.BiLesson2TestKnowledge_Title,
                Style = (Style)LookupStaticResource("H4BoldStyle"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15)
            };
            content.Children.Add(titleLabel);

            var questionLabel = new Label
            {
                Text = AppResources.BiLesson2TestKnowledge_Question,
                Style = (Style)LookupStaticResource("HeadlineBoldStyle"),
                LineHeight = 1.2,
                Margin = new Thickness(0, 25)
            };
            content.Children.Add(questionLabel);

            SetUpAnswer(content, coffee, "Coffee", AppResources.BladderIrritant_Coffee, "CoffeeSelected", answerBackgroundConverter);
            SetUpAnswer(content, tea, "Tea", AppResources.BladderIrritant_Tea, "TeaSelected", answerBackgroundConverter);
            SetUpAnswer(content, alcohol, "Alcohol", AppResources.BladderIrritant_Alcohol, "AlcoholSelected", answerBackgroundConverter);
            SetUpAnswer(content, soda, "Soda", AppResources.BladderIrritant_Soda, "SodaSelected", answerBackgroundConverter);
            SetUpAnswer(content, carbonatedBeverages, "CarbonatedBeverages", AppResources.BladderIrritant_CarbonatedBeverages, "CarbonatedBeveragesSelected", answerBackgroundConverter);
            SetUpAnswer(content, artificialSweeteners, "ArtificialSweeteners", AppResources.BladderIrritant_ArtificialSweeteners, "ArtificialSweetenersSelected", answerBackgroundConverter);
            SetUpAnswer(content, allOfTheAbove, "AllOfTheAbove", AppResources.Answer_AllOfTheAbove, "AllOfTheAboveSelected", answerBackgroundConverter);

            card.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAnswerSubmitted"));
            card.SetBinding(Frame.BorderColorProperty, new Binding("AnswerCorrect", converter: infoBorderConverter));
            card.SetBinding(VisualElement.BackgroundColorProperty, new Binding("AnswerCorrect", converter: infoBackgroundConverter));
            card.HorizontalOptions = LayoutOptions.CenterAndExpand;
            card.VerticalOptions = LayoutOptions.StartAndExpand;
            card.HasShadow = false;
            card.CornerRadius = 5f;
            card.Margin = new Thickness(0, 20, 0, 0);

            var cardContent = new StackLayout();
            var cardHeader = new StackLayout { Orientation = StackOrientation.Horizontal };

            correctIcon.AutomationId = "CorrectIcon";
            correctIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("AnswerCorrect"));
            correctIcon.SvgImageSource = "RenneDex.Graphics.Icon_Correct.svg";
            correctIcon.HeightRequest = 10d;
            correctIcon.Margin = new Thickness(-10, 0);
            cardHeader.Children.Add(correctIcon);

            incorrectIcon.AutomationId = "IncorrectIcon";
            incorrectIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("AnswerIncorrect"));
            incorrectIcon.SvgImageSource = "RenneDex.Graphics.Icon_Incorrect.svg";
            incorrectIcon.HeightRequest = 10d;
            incorrectIcon.Margin = new Thickness(-10, 0);
            cardHeader.Children.Add(incorrectIcon);

            var infoTitleLabel = new Label();
            infoTitleLabel.SetBinding(Label.TextProperty, new Binding("AnswerCorrect", converter: infoTitleConverter));
            infoTitleLabel.Style = (Style)LookupStaticResource("HeadlineBoldStyle");
            infoTitleLabel.VerticalTextAlignment = TextAlignment.Center;
            infoTitleLabel.Margin = new Thickness(5, 0);
            cardHeader.Children.Add(infoTitleLabel);
            cardContent.Children.Add(cardHeader);

            var divider = new BoxView
            {
                HeightRequest = 1d,
                Color = (Color)LookupStaticResource("GreyScale_Grey_G500"),
                Margin = new Thickness(0, 5)
            };
            cardContent.Children.Add(divider);

            var infoDescriptionLabel = new Label();
            infoDescriptionLabel.SetBinding(Label.TextProperty, new Binding("AnswerCorrect", converter: infoDescriptionConverter));
            infoDescriptionLabel.Style = (Style)LookupStaticResource("BodyRegularStyle");
            infoDescriptionLabel.LineHeight = 1.2;
            cardContent.Children.Add(infoDescriptionLabel);

            card.Content = cardContent;
            content.Children.Add(card);
            content.Children.Add(scrollToHere);
            scrollView.ScrollableContent.Add(content);
            rootGrid.Children.Add(scrollView);

            var buttonGrid = new Grid { Margin = new Thickness(15, 5, 15, 15) };
            Grid.SetRow(buttonGrid, 2);
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var continueButton = new Button();
            Grid.SetColumn(continueButton, 1);
            continueButton.Style = (Style)LookupStaticResource("SecondaryButtonN9");
            continueButton.SetBinding(Button.CommandProperty, new Binding("ContinueCommand"));
            continueButton.WidthRequest = 230d;
            continueButton.SetBinding(Button.TextProperty, new MultiBinding
            {
                Converter = buttonTextConverter,
                Bindings =
                {
                    new Binding("IsAnswerSubmitted"),
                    new Binding("IsLastStep")
                }
            });
            buttonGrid.Children.Add(continueButton);
            rootGrid.Children.Add(buttonGrid);

            this.SetValue(ContentView.ContentProperty, rootGrid);
        }

        /// <summary>
        /// Checked state and background both bind to selectedPath; for Tea, the row is checked and
        /// tinted with the plum color when TeaSelected is true, and uses view_background otherwise.
        /// </summary>
        private static void SetUpAnswer(StackLayout parent, RadioButton answer, string automationId, string title, string selectedPath, IValueConverter backgroundConverter)
        {
            answer.AutomationId = automationId;
            answer.SetValue(RadioButton.TitleProperty, title);
            answer.SetBinding(RadioButton.IsCheckedProperty, new Binding(selectedPath, BindingMode.TwoWay));
            answer.SetBinding(VisualElement.IsEnabledProperty, new Binding("RadioButtonsEnabled", BindingMode.TwoWay));
            answer.SetValue(RadioButton.BorderImageSourceProperty, "Branelin9RadioBorder");
            answer.SetValue(RadioButton.CheckmarkImageSourceProperty, "Branelin9RadioChecked");
            answer.LabelStyle = (Style)LookupApplicationResource(answer, "GenderRadioText");
            answer.SetBinding(VisualElement.BackgroundColorProperty, new Binding(selectedPath, converter: backgroundConverter));
            answer.SetValue(VisualElement.WidthRequestProperty, 1920d);
            answer.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 10));
            parent.Children.Add(answer);
        }

        /// <summary>
        /// Checks the element's own resources, then the application's, and returns null when
        /// neither has the key.
        /// </summary>
        private static object LookupApplicationResource(VisualElement element, string key)
        {
            if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }

        private object LookupStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return LookupApplicationResource(this, key);
        }

        /// <summary>
        /// The name scope throws if the name is already registered; StyleId takes the name only
        /// when none was set.
        /// </summary>
        private static void RegisterElementName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }
    }
}
