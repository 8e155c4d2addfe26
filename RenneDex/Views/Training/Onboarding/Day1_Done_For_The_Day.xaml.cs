/*
 * Page that takes its view model through the constructor, uses it as the binding context and, each
 * time the page appears, loads an embedded SVG into SvgControl with Color.Blue.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Training.Onboarding;
using RenneDex.Services;

namespace RenneDex.Views.Training.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Day1DoneForTheDayView : ContentPage
    {
        private readonly Day1DoneForTheDayViewModel _viewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not only at construction, so the image is loaded again
            // whenever the page returns to view.
            SVGServices.LoadImageFromFile(SvgControl, "RenneDex.Graphics.branelin-teacher.svg", Color.Blue);
        }

        public Day1DoneForTheDayView(Day1DoneForTheDayViewModel vm)
        {
            InitializeComponent();
            // The chained assignment keeps the field and the binding context on the same instance.
            BindingContext = this._viewModel = vm;
        }
    }
}
