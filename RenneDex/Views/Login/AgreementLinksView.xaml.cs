/*
 * Builds the agreement page from its XAML and binds it to the given model, whose commands run the
 * two links and the agree button.
 */
using RenneDex.ViewModels.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreementLinksView : ContentPage
    {
        public AgreementLinksView(AgreementLinksViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
