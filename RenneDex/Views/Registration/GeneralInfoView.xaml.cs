/*
 * Binds the page to an injected view model and, on appearing while that model reports it is not
 * initialized, shows an activity popup, awaits the model's initialization, then calls
 * ForceUpdate(0) on the scroll view; every appearance then clears the model's Executing flag.
 */
using System;

using RenneDex.ViewModels.Registration;
using RenneDex.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralInfoView : ContentPage
    {
        private readonly GeneralInfoViewModel _viewModel;
        private readonly IPopupService _popupService;

        public GeneralInfoView(GeneralInfoViewModel viewModel, IPopupService popupService)
        {
            _viewModel = viewModel;
            _popupService = popupService;

            InitializeComponent();

            BindingContext = _viewModel;
        }

        protected override async void OnAppearing()
        {
            if (!_viewModel.IsInitialized)
            {
                await _popupService.ShowActivityPopup(false, false);
                await _viewModel.InitializeAsync();
                BranelinScrollView.ForceUpdate(0);
            }

            // Reset on every appearance, including when initialization was skipped.
            _viewModel.Executing = false;
            base.OnAppearing();
        }
    }
}
