/*
 * Page that binds to an injected view model, draws a logo whenever it appears, and passes its
 * progress bar control to the view model.
 */
using System.Runtime.CompilerServices;
using RenneDex.Controls;
using RenneDex.Services;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InternetConnectionView : ContentPage
    {
        readonly InternetConnectionViewModel _viewModel;

        public InternetConnectionView(InternetConnectionViewModel vm)
        {
            InitializeComponent();
            // The field and the binding context hold the same view model instance.
            this.BindingContext = _viewModel = vm;
        }

        protected override void OnAppearing()
        {
            SVGServices.LoadImageFromFile(SVGImage, 
                "RenneDex.Graphics.branelin-logo-moss.svg", 
                Color.Blue);
            // Set on every appearance, after InitializeComponent has created the control, so the
            // view model can update the bar.
            _viewModel.ProgressBar = ProgressBar;
            base.OnAppearing();
        }
    }
}
