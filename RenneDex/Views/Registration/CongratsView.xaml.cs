/*
 * Shows a registration congratulations page that draws an embedded SVG each time it appears and
 * then sets the view model's ExecuteNext flag.
 */
using RenneDex.Services;
using RenneDex.ViewModels.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CongratsView : ContentPage
    {
        CongratsViewModel viewModel;

        public CongratsView( CongratsViewModel vm)
        {
            InitializeComponent();

            // With a null view model, no BindingContext is set and the field stays null, so
            // OnAppearing skips the flag.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
               
            }
        }
        protected override void OnAppearing()
        {
            SVGServices.LoadImageFromFile(SVGImage, "RenneDex.Graphics.congratsTrumpet.svg", Color.Black);
            base.OnAppearing();

            // This runs on every appearance.
            if (viewModel != null)
                viewModel.ExecuteNext = true;
        }
    }

}
