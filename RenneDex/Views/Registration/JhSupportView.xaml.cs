/*
 * Builds the compiled XAML page and binds it to the given registration view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Registration;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JhSupportView : ContentPage
    {
        public JhSupportView(JhSupportViewModel viewModel)
        {
            InitializeComponent();

            // A null view model leaves BindingContext unset instead of assigning null.
            if (viewModel != null)
            {
                BindingContext = viewModel;
            }
        }
    }
}
