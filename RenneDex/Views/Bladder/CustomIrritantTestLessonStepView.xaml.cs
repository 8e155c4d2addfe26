/*
 * Hosts the custom irritant test lesson step. It binds the page content to the step's view model
 * and gives the view model a callback, so that a submitted answer scrolls the view down to the
 * ScrollToHere element.
 */
using RenneDex.ViewModels.Bladder;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomIrritantTestLessonStepView : BaseStepView
    {
        public CustomIrritantTestLessonStepViewModel ViewModel { get; }

        public CustomIrritantTestLessonStepView(CustomIrritantTestLessonStepViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            // ViewModel and the binding context both get the same instance, so ViewModel is
            // already set when the next line uses it.
            Content.BindingContext = ViewModel = viewModel;
            ViewModel.AnswerSubmitted = ScrollToEndAsync;
        }

        private async Task ScrollToEndAsync()
        {
            await ScrollView.ScrollView.ScrollToAsync(ScrollToHere, ScrollToPosition.End, true);
            // The same animated scroll runs a second time, and it starts only after the first one
            // has completed.
            await ScrollView.ScrollView.ScrollToAsync(ScrollToHere, ScrollToPosition.End, true);
        }
    }
}
