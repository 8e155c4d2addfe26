/*
 * Builds a quiz question step: the view model receives the XAML answer layout, and once an answer
 * is submitted it calls back into the view to scroll, with animation, until ScrollToHere sits at
 * the end of the visible area.
 */
using System.Threading.Tasks;
using RenneDex.ViewModels.Bladder;
using RenneDex.Views;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizQuestionView : BaseStepView
    {
        public QuizQuestionViewModel ViewModel { get; }
        public QuizQuestionView(QuizQuestionViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            viewModel.AnswerStack = AnswerStack;

            Content.BindingContext = ViewModel = viewModel;
            // Assigned as a delegate, so the view model can trigger scrolling without holding a
            // reference to the scroll view.
            ViewModel.AnswerSubmitted = ScrollToEndAsync;
        }

        private async Task ScrollToEndAsync()
        {
            await Task.Delay(100);
            await ScrollView.ScrollView.ScrollToAsync(ScrollToHere, Xamarin.Forms.ScrollToPosition.End, true);
        }
    }
}
