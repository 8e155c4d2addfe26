/*
 * Compiled XAML page whose bindings read from a NewInstallViewModel obtained through
 * AutoFacResolver.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels;

namespace RenneDex.Views.NewInstall
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSoundView : ContentPage
    {
        #region Constructors

        public TestSoundView()
        {
            InitializeComponent();

            var viewModel = AutoFacResolver.Resolve<NewInstallViewModel>();

            // Set after InitializeComponent has built the XAML controls, so their bindings resolve
            // against this view model.
            BindingContext = viewModel;
        }

        #endregion
    }
}
