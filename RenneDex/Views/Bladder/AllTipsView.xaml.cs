/*
 * Shows the bladder quick-tips page. The constructor stores the popup service, makes the view
 * model the binding context, builds the XAML and registers the title and back handler with app.
 * Each time the page appears, a busy popup is shown while the tips load and is hidden afterwards.
 * Back removes the page from the main page's navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.Services;
using RenneDex.ViewModels.Bladder;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllTipsView : ContentPage
    {
        private readonly IPopupService _popupService;
        private readonly AllTipsViewModel _viewModel;

        public AllTipsView(App app, AllTipsViewModel viewModel, IPopupService popupService)
        {
            _popupService = popupService;

            BindingContext = _viewModel = viewModel;

            InitializeComponent();

            app.SetPageTitle(this, Strings.AppResources.Bladder_Education_QuickTips);
            app.EnableBackButton(this, OnBackClicked);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so the tips reload whenever the page comes back into
            // view.
            await _popupService.ShowActivityPopup(false, false);
            await _viewModel.LoadAllTipsAsync();
            await _popupService.HideActivityPopup();
        }

        void OnBackClicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.RemovePage(this);
        }
    }
}
