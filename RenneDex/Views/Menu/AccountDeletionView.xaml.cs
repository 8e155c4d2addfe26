/*
 * Xamarin.Forms page that loads its compiled XAML and binds it to the view model passed to its
 * constructor.
 */
using RenneDex.ViewModels.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountDeletionView : ContentPage
    {
        private readonly AccountDeletionViewModel _viewModel;

        public AccountDeletionView(AccountDeletionViewModel vm)
        {
            InitializeComponent();

            // The field and the BindingContext share one instance.
            BindingContext = _viewModel = vm;
        }
    }
}
