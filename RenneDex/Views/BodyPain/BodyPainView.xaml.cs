/*
 * Shows a body pain page whose view model is given the page's Body control and set as binding
 * context. OnDisappearing disposes and drops that view model, so each later OnAppearing resolves
 * and initialises a fresh one.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.BodyPain
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BodyPainView : ContentPage
    {
        private BodyPainViewModel viewModel;

        public BodyPainView(BodyPainViewModel vm)
        {
            InitializeComponent();
            // A null argument leaves all setup to OnAppearing.
            if (vm != null)
            {
                viewModel = vm;
                viewModel.SvgControl = Body;
                BindingContext = viewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // use the constructor one whenever it works
            if (viewModel == null)
            {
                // Reached on first appearance without a constructor argument, or after
                // OnDisappearing cleared the field.
                viewModel = AutoFacResolver.Resolve<BodyPainViewModel>(); ;
                viewModel.SvgControl = Body;
                viewModel.Init();
                BindingContext = viewModel;
            }
        }

        protected override void OnDisappearing()
        {
            viewModel.Dispose();
            viewModel = null;
            base.OnDisappearing();
        }
    }
}
