/*
 * Page for the not-eligible registration state, bound to the view model it is given. Each time it
 * appears, it loads an SVG logo and sets three Execute flags on the view model back to true. A
 * touch on the page's touch effect runs the view model's support command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.Services;
using RenneDex.ViewModels.Registration;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotEligibleView : ContentPage
    {
        private readonly NotEligibleViewModel viewModel;

        public NotEligibleView(NotEligibleViewModel vm)
        {
            InitializeComponent();

            // With a null view model, BindingContext stays unset and every later view-model step
            // is skipped.
            if (vm != null)
            {
                this.viewModel = vm;
                this.BindingContext = this.viewModel;
            }
        }

        protected override void OnAppearing()
        {
            SVGServices.LoadImageFromFile(this.SVGImage, "RenneDex.Graphics.branelin-logo-moss.svg", Color.Black);

            if(this.viewModel != null)
            {
                // This runs on every appearance, so all three flags are true again whenever the
                // page is shown.
                this.viewModel.ExecuteOk = true;
                this.viewModel.ExecuteReEnter = true;
                this.viewModel.ExecuteSupport = true;
            }
            
            base.OnAppearing();
        }

        private void TouchEffect_OnCompleted(object sender, Xamarin.CommunityToolkit.Effects.TouchCompletedEventArgs args)
        {
            if (this.viewModel != null)
            {
                // The support command is run with a null parameter.
                this.viewModel.SupportCommand.Execute(null);
            }
        }
    }
}
