/*
 * Page code that binds to its injected screen model and clears the activity popup whenever the
 * page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.IntroToBranelinViewModels;

namespace RenneDex.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntroToBranelinCongratsView : ContentPage
    {

        #region Fields

        private readonly Services.IPopupService _popupService;
        private readonly IntroToBranelinCongratsViewModel _viewModel;

        #endregion

        #region Constructors

        public IntroToBranelinCongratsView(IntroToBranelinCongratsViewModel viewModel, Services.IPopupService popupService)
        {
            _popupService = popupService;
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against the model as soon as they are built.
            BindingContext = _viewModel = viewModel;
            InitializeComponent();
        }

        #endregion

        #region Overrides
        protected async override void OnAppearing()
        {
            // This runs on every appearance of the page, not just the first.
            await _popupService.HideActivityPopup();
        }

        #endregion

    }
}
