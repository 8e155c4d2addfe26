/*
 * Shows the first-training instructions page for a view model it receives from its caller. The
 * constructor binds the view model, subscribes the page to its step changes, and sets the title
 * and close button. The first appearance loads the view model's data behind an activity popup.
 * Each step change scrolls the page to the top and shows or hides the back and menu buttons for
 * the current phase.
 */
using System;
using System.Threading.Tasks;
using RenneDex.Controls.ViewModels;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstTrainingInstructionsView : ContentPage
    {
        private readonly IPopupService _popupService;
        private readonly App _app;

        public FirstTrainingInstructionsView(FirstTrainingInstructionsViewModel viewModel, App app, IPopupService popupService)
        {
            InitializeComponent();
            _popupService = popupService;
            _app = app;

            BindingContext = ViewModel = viewModel;
            // Plain assignment replaces any earlier StepChanged handler, so this page is the only
            // one the view model notifies.
            ViewModel.StepChanged = OnStepChangedAsync;

            _app.SetPageTitle(this, AppResources.Bladder_FirstTimeInstructions_Title, null, SvgDataType.SvgImage,
                "BoldFont");

            EnableMenuButton();
        }

        public FirstTrainingInstructionsViewModel ViewModel { get; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The NeedsInit check keeps later appearances from loading the data again.
            if (ViewModel.NeedsInit)
            {
                await _popupService.ShowActivityPopup(false, false);
                await ViewModel.InitAsync();
                await _popupService.HideActivityPopup();
            }
        }

        private async Task OnStepChangedAsync()
        {
            // The scroll jumps to the top without animation, so each new step opens at its
            // beginning.
            await MainScrollView.ScrollView.ScrollToAsync(0, 0, false);

            // The Intro phase has no back button. Every other phase passes the view model to
            // EnableBackButton.
            if (ViewModel.CurrentViewPhase == FirstTrainingInstructionsViewModel.ViewPhase.Intro)
            {
                _app.DisableBackButton(this);
            }
            else
            {
                _app.EnableBackButton(this, ViewModel);
            }

            // The Outro phase hides the close button. Leaving Outro restores it through the same
            // helper the constructor uses.
            if (ViewModel.CurrentViewPhase == FirstTrainingInstructionsViewModel.ViewPhase.Outro)
            {
                _app.DisableMenuButton(this);
            }
            else
            {
                EnableMenuButton();
            }
        }

        private void EnableMenuButton()
        {
            _app.EnableMenuButton(this, OnMenuButtonClicked, "RenneDex.Graphics.X_blue.svg");
        }

        private async void OnMenuButtonClicked(object sender, EventArgs e)
        {
            // This pops from the navigation stack of Application.Current.MainPage, not from this
            // page's own Navigation property.
            var navigation = Application.Current.MainPage.Navigation;
            await navigation.PopAsync();
        }
    }
}
