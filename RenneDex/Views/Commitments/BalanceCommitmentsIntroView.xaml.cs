/*
 * Page that binds to the view model it is given and tries to draw an SVG into InstructorImage,
 * carrying on without it if loading throws.
 */
using RenneDex.Controls;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.ViewModels.Commitments;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Commitments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BalanceCommitmentsIntroView : ContentPage
    {
        public BalanceCommitmentsIntroViewModel ViewModel { get; }

        public BalanceCommitmentsIntroView(BalanceCommitmentsIntroViewModel viewModel)
        {
            // Runs first so InstructorImage is created before the SVG load uses it.
            InitializeComponent();

            // One instance serves as both ViewModel and the binding context.
            BindingContext = ViewModel = viewModel;

            // Load Instructor SVG image
            try
            {
                SVGServices.LoadImageFromFile(InstructorImage, "RenneDex.Graphics.Instructor.svg", Xamarin.Forms.Color.White);
            }
            catch
            {
                // If SVG loading fails, just continue without the image
            }
        }
    }
}
