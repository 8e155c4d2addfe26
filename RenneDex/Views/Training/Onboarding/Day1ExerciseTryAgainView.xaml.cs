/*
 * Page that shows its injected view model through bindings and, every time it appears, loads an
 * embedded SVG resource into SvgControl.
 */
using RenneDex.Services;
using RenneDex.ViewModels.Training.Onboarding;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Day1ExerciseTryAgainView : ContentPage
    {
        private readonly Day1ExerciseTryAgainViewModel _viewModel;

        public Day1ExerciseTryAgainView(Day1ExerciseTryAgainViewModel vm)
        {
            InitializeComponent();

            // The same instance serves as the XAML binding context and as the code-behind's
            // reference.
            BindingContext = _viewModel = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs in OnAppearing, so it runs again each time the page is shown.
            SVGServices.LoadImageFromFile(
                SvgControl,
                "RenneDex.Graphics.nymblscience-logo.svg",
                Color.Blue);
        }
    }
}
