/*
 * Builds the popup's XAML layout, then binds its root content to the supplied view model, which is
 * also exposed as ViewModel.
 */
using RenneDex.Controls.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RenneDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharePopupView : PopupPage
    {
        public SharePopupViewModel ViewModel { get; }

        public SharePopupView(SharePopupViewModel viewModel)
        {
            InitializeComponent();
            // This must follow InitializeComponent, because Content only exists once the XAML
            // layout is built.
            Content.BindingContext = ViewModel = viewModel;
        }
    }
}
