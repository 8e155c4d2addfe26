/*
 * Shows a celebration view model, taken from the constructor or, if none was given, resolved when
 * the page first appears; either way the model gets the page's Logo control before becoming the
 * binding context.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CelebrationView : ContentPage
    {
        public CelebrationViewModel ViewModel { get; set; }

        public CelebrationView(CelebrationViewModel vm)
        {
            InitializeComponent();
            if(vm != null)
            {
                ViewModel = vm;
                ViewModel.SVGControl = Logo;
                BindingContext = ViewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A model passed to the constructor is kept, and a resolved one is reused on later
            // appearances.
            if (ViewModel == null)
            {
                ViewModel = AutoFacResolver.Resolve<CelebrationViewModel>();
                ViewModel.SVGControl = Logo;
                BindingContext = ViewModel;
            }
        }
    }
}
