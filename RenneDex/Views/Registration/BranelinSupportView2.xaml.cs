/*
 * Page that binds an optional view model, draws an embedded SVG image each time it appears, then
 * sets the view model's ExecuteOk flag.
 */
using RenneDex.Services;
using RenneDex.ViewModels.Registration;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BranelinSupportView2 : ContentPage
    {
        private readonly BranelinSupportViewModel2 viewModel;

        public BranelinSupportView2(BranelinSupportViewModel2 vm)
        {
            InitializeComponent();
            // With a null view model, BindingContext stays unset and the field stays null, so
            // OnAppearing skips ExecuteOk.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }


        protected override void OnAppearing()
        {
            // The image loads on every appearance, not once at construction.
            SVGServices.LoadImageFromFile(SVGImage, "RenneDex.Graphics.branelinSupport.svg", Color.Black);
            base.OnAppearing();
            if (viewModel != null)
                viewModel.ExecuteOk = true;
        }
    }
}
