/*
 * Shows a bladder course hub page bound to its view model, restores the tab index held by a
 * resolved state machine each time it appears, and tints the status bar and header with the course
 * color. Tinting waits until the view model reports that it has initialized, through a callback
 * wired in the constructor. After that, each later appearance reapplies the tint directly.
 */
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.ViewModels;
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System;
using RenneDex.DeviceInterface;
using RenneDex.Services;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EducationCourseHubView : ContentPage
    {
        private readonly App _app;
        private readonly IStatusBar _statusBarService;
        private readonly IPopupService _popupService;

        public EducationCourseHubViewModel ViewModel { get; }

        /// <summary>
        /// Set only by the init callback; until then OnAppearing skips the status bar color, since
        /// the course color may not be ready.
        /// </summary>
        private bool _viewModelWasInitialized = false;

        public EducationCourseHubView(EducationCourseHubViewModel viewModel, App app, IPopupService popupService)
        {
            _app = app;
            _popupService = popupService;

            InitializeComponent();

            BindingContext = ViewModel = viewModel;

            _statusBarService = DependencyService.Get<IStatusBar>();
            
            // Assigned after the binding context is set, so the callback can read
            // ViewModel.CourseBackgroundColor.
            ViewModel.OnInitComplete = ViewModel_OnInitComplete;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Read before the queued work runs, so the tab restored is the state machine's index
            // at the moment of appearing.
            var selectedIndex = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().TabIndex;

            // Queued on the main thread and run after OnAppearing returns: an activity popup
            // covers a 250 ms pause before the tab is selected.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await _popupService.ShowActivityPopup(false, false);

                await Task.Delay(250);

                TabView.SelectedIndex = selectedIndex;

                await _popupService.HideActivityPopup();
            });

            if (_viewModelWasInitialized)
            {
                _statusBarService.SetBackgroundColor(ViewModel.CourseBackgroundColor);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Passing null replaces the course tint set on appearing or on init.
            _statusBarService.SetBackgroundColor(null);
        }

        private void ViewModel_OnInitComplete()
        {
            _viewModelWasInitialized = true;

            _app.SetBranelinHeaderBackgroundColor(this, ViewModel.CourseBackgroundColor);
            _statusBarService.SetBackgroundColor(ViewModel.CourseBackgroundColor);
        }
    }
}
