/*
 * Page that binds to an injected view model and forwards back-button callbacks and reset requests
 * to it.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels.Training.Onboarding;

namespace RenneDex.Views.Training.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Day1PickExerciseView : ContentPage
    {
        private readonly Day1PickExerciseViewModel _viewModel;
        public Day1PickExerciseView(Day1PickExerciseViewModel viewModel)
        {
            InitializeComponent();

            // One instance serves both the XAML bindings and the forwarding methods below.
            BindingContext = _viewModel = viewModel;
        }

        public void Initialize(Action enableBackButton, Action disableBackButton)
        {
            _viewModel.Initialize(enableBackButton, disableBackButton);
        }


        public async Task ResetAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, typically the UI thread.
            await _viewModel.ResetAsync().ConfigureAwait(true);
        }
    }
}
