/*
 * Hosts the account deletion warning page bound to the given view model; on each appearance it
 * reloads the logo, clears the confirmation entry and then forces a scroll view update.
 */
using System.Runtime.CompilerServices;
using RenneDex.Services;
using RenneDex.ViewModels.Menu;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountDeletionWarningView : ContentPage
    {

        readonly AccountDeletionWarningViewModel _viewModel;

        public AccountDeletionWarningView(AccountDeletionWarningViewModel vm)
        {
            this.InitializeComponent();

            // A null view model leaves BindingContext unset and _viewModel null.
            if (vm != null)
            {
                BindingContext = _viewModel = vm;
            }
        }

        protected override void OnAppearing()
        {
            SVGServices.LoadImageFromFile(SVGImage, "RenneDex.Graphics.branelin-logo-moss.svg", Color.Black);

            // Cleared on every appearance so earlier typed confirmation text does not remain.
            ConfirmEntry.Text = string.Empty;

            base.OnAppearing();

            BranelinScrollView.ForceUpdate();

        }
    }
}
