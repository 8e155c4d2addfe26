/*
 * Holds the parameterless constructor and the view-model bindings for the custom bladder irritant
 * knowledge-check step. After InitializeComponent creates the controls, BindViewModel binds each
 * of the seven drink answers' checked state two-way to its own flag on
 * CustomIrritantTestLessonStepViewModel, and their enabled state to RadioButtonsEnabled. The
 * result card, the correct and incorrect icons, and the ScrollToHere marker follow the submission
 * and correctness flags.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    public partial class CustomIrritantTestLessonStepView : BaseStepView
    {
        public CustomIrritantTestLessonStepView() : base(null)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns every control field used here; before
            // it runs those fields are null.
            BindViewModel();
        }

        /// <summary>
        /// Each call replaces the binding set on the same property during InitializeComponent. The
        /// modes here are therefore the ones in effect, so IsEnabled uses the default mode rather
        /// than TwoWay.
        /// </summary>
        private void BindViewModel()
        {
            Coffee.SetBinding(RenneDex.Controls.RadioButton.IsCheckedProperty, nameof(CustomIrritantTestLessonStepViewModel.CoffeeSelected), BindingMode.TwoWay);
            Coffee.SetBinding(VisualElement.IsEnabledProperty, nameof(CustomIrritantTestLessonStepViewModel.RadioButtonsEnabled));
            Tea.SetBinding(RenneDex.Controls.RadioButton.IsCheckedProperty, nameof(CustomIrritantTestLessonStepViewModel.TeaSelected), BindingMode.TwoWay);
            Tea.SetBinding(VisualElement.IsEnabledProperty, nameof(CustomIrritantTestLessonStepViewModel.RadioButtonsEnabled));
            Alcohol.SetBinding(RenneDex.Controls.RadioButton.IsCheckedProperty, nameof(CustomIrritantTestLessonStepViewModel.AlcoholSelected), BindingMode.TwoWay);
            Alcohol.SetBinding(VisualElement.IsEnabledProperty, nameof(CustomIrritantTestLessonStepViewModel.RadioButtonsEnabled));
            Soda.SetBinding(RenneDex.Controls.RadioButton.IsCheckedProperty, nameof(CustomIrritantTestLessonStepViewModel.SodaSelected), BindingMode.TwoWay);
            Soda.SetBinding(VisualElement.IsEnabledProperty, nameof(CustomIrritantTestLessonStepViewModel.RadioButtonsEnabled));
            CarbonatedBeverages.SetBinding(RenneDex.Controls.RadioButton.IsCheckedProperty, nameof(CustomIrritantTestLessonStepViewModel.CarbonatedBeveragesSelected), BindingMode.TwoWay);
            CarbonatedBeverages.SetBinding(VisualElement.IsEnabledProperty, nameof(CustomIrritantTestLessonStepViewModel.RadioButtonsEnabled));
            ArtificialSweeteners.SetBinding(RenneDex.Controls.RadioButton.IsCheckedProperty, nameof(CustomIrritantTestLessonStepViewModel.ArtificialSweetenersSelected), BindingMode.TwoWay);
            ArtificialSweeteners.SetBinding(VisualElement.IsEnabledProperty, nameof(CustomIrritantTestLessonStepViewModel.RadioButtonsEnabled));
            AllOfTheAbove.SetBinding(RenneDex.Controls.RadioButton.IsCheckedProperty, nameof(CustomIrritantTestLessonStepViewModel.AllOfTheAboveSelected), BindingMode.TwoWay);
            AllOfTheAbove.SetBinding(VisualElement.IsEnabledProperty, nameof(CustomIrritantTestLessonStepViewModel.RadioButtonsEnabled));
            // Only visibility is rebound here; the card's border and background colors keep the
            // converter bindings on AnswerCorrect set during layout.
            Card.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomIrritantTestLessonStepViewModel.IsAnswerSubmitted));
            CorrectIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomIrritantTestLessonStepViewModel.AnswerCorrect));
            IncorrectIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomIrritantTestLessonStepViewModel.AnswerIncorrect));
            // The marker shares AnswerCorrect with CorrectIcon, so both appear and disappear
            // together.
            ScrollToHere.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomIrritantTestLessonStepViewModel.AnswerCorrect));
        }
    }
}
