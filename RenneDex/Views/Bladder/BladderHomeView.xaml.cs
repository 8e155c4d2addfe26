/*
 * Hosts a page with a two-tab view that shares one view model as its binding context.
 * SetSelectedTabAsync reads the last tab choice from the shared data cache and shows that tab
 * without animation. The two tap handlers write the choice back to that cache, so a later call to
 * SetSelectedTabAsync reopens the same tab. The tap handlers also send an analytics event.
 */
using RenneDex.DataAccess.Services;
using RenneDex.ViewModels.Bladder;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using xct = Xamarin.CommunityToolkit.UI.Views;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BladderHomeView : ContentPage
    {
        readonly RenneDex.Services.IPopupService _popupService;
        readonly RenneDex.AppTracking.IEventService _eventService;

        readonly RenneDex.DeviceInterface.IStatusBar _statusBarService;

        public RenneDex.ViewModels.Bladder.BladderHomeViewModel ViewModel { get; }

        public BladderHomeView(RenneDex.ViewModels.Bladder.BladderHomeViewModel viewModel, RenneDex.Services.IPopupService popupService,
                               RenneDex.AppTracking.IEventService eventService)
        {
            InitializeComponent();

            // The page's binding context and the ViewModel property refer to the same instance.
            BindingContext = ViewModel = viewModel;

            _popupService = popupService;
            _eventService = eventService;

            // Unlike the popup and event services, the status bar service comes from
            // DependencyService rather than the constructor.
            _statusBarService = DependencyService.Get<RenneDex.DeviceInterface.IStatusBar>();
        }

        public async Task SetSelectedTabAsync()
        {
            // Switching tabs while transitions are off changes the tab with no animation; they are
            // turned back on after the index is set.
            BladderTabView.IsTabTransitionEnabled = false;

            var dataCache = AutoFacResolver.Resolve<IDataCache>();

            // Training maps to index 1; Education, None and any other value map to index 0.
            switch (dataCache.BladderTabSelected)
            {
                case IDataCache.BladderTabSelection.Training:
                    BladderTabView.SelectedIndex = 1;
                    break;
                case IDataCache.BladderTabSelection.Education:
                case IDataCache.BladderTabSelection.None:
                default:
                    BladderTabView.SelectedIndex = 0;
                    break;
            }

            BladderTabView.IsTabTransitionEnabled = true;

            // The page waits 500 ms before passing null to the status bar service.
            await Task.Delay(500);
            _statusBarService.SetBackgroundColor(null);
        }

        void EducationTabTapped(object sender, xct.TabTappedEventArgs e)
        {
            AutoFacResolver.Resolve<IDataCache>().BladderTabSelected = IDataCache.BladderTabSelection.Education;
            // Both tap events send the same keys, and only the label differs.
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "bladder hub",
                ["type"] = "tab",
                ["purpose"] = "navigate",
                ["label"] = "education"
            });
        }

        void TrainingTabTapped(object sender, xct.TabTappedEventArgs e)
        {
            AutoFacResolver.Resolve<IDataCache>().BladderTabSelected = IDataCache.BladderTabSelection.Training;
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "bladder hub",
                ["type"] = "tab",
                ["purpose"] = "navigate",
                ["label"] = "training"
            });
        }
    }
}
