/*
 * Drives a home page with a two-tab balance view whose selected tab is saved in the data cache.
 * Each time the page appears, it tracks one analytics event if the app was opened from a
 * notification and clears the preferences that flagged it. If the balance training reminder is on
 * but the device lacks notification permission, it asks for permission and shows an explanatory
 * popup if the user refuses. The tab tap handlers write the chosen tab to the cache, and
 * OnAppearing restores that tab the next time the page appears.
 */
using RenneDex.DataAccess.Services;
using RenneDex.DeviceInterface;
using RenneDex.Services;
using RenneDex.ViewModels;
using RenneDex.Views.Menu;
using RenneDex.Models.BranelinAPI;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using RenneDex.AppTracking;
using System.Linq;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Branelin9HomeScreenView : ContentPage
    {
        readonly IPopupService _popupService;
        readonly BranelinCloudAPI _cloudApi;
        readonly IDataCache _dataCache;
        readonly INotificationPermissionService _notificationPermissionService;
        /// <summary>
        /// Static, so every instance of this page shares it, and once a request is refused it stays
        /// set for the rest of the process.
        /// </summary>
        static bool _showedNoPermissionModal;

        public Branelin9HomeScreenView(Branelin9HomeScreenViewModel vm, IPopupService popupService, BranelinCloudAPI cloudApi,
            IDataCache dataCache)
        {
            InitializeComponent();
            _popupService = popupService;
            _cloudApi = cloudApi;
            _dataCache = dataCache;
            // Resolved through the Xamarin.Forms DependencyService instead of being passed to the
            // constructor like the other services.
            _notificationPermissionService = DependencyService.Get<INotificationPermissionService>();
            BindingContext = vm;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Preferences.Get("LaunchedFromNotification", false))
            {
                // Cleared first so the event is tracked only once per notification launch, even if
                // the page appears again.
                Preferences.Set("LaunchedFromNotification", false);

                var daysSinceLast = Preferences.Get("LaunchDaysSinceLast", 0);
                // Reset so that a later launch not from a notification cannot reuse an old count;
                // a missing value reads as 0.
                Preferences.Set("LaunchDaysSinceLast", 0);

                AutoFacResolver.Resolve<IEventService>().TrackEvent("app_link_tapped",
                    new Dictionary<string, object>()
                    {
                        { "screen", "notification" },
                        { "type", "notification" },
                        { "purpose", "launch app" },
                        { "label", "Daily Reminder" },
                    { "Days", daysSinceLast }
                });
            }

            // In iOS, once user selected NO on permission popup, it won't be called.
            // This flag to make sure we only show the popup once.
            if (!_showedNoPermissionModal && await IsReminderEnabled() && !await IsDeviceAppNotificationPermissionGranted())
            {
                // Reached only when the static flag is unset, the reminder is enabled and
                // permission is missing, checked in that order with short-circuiting, so the
                // settings request is skipped once the flag is set.
                var permResult = await _notificationPermissionService.RequestNotificationPermission();
                if (!permResult)
                {
                    _showedNoPermissionModal = true;
                    await ShowNoNotificationPermissionPopup();
                }
            }

            var savedTabInBalance = AutoFacResolver.Resolve<IDataCache>().BalanceTabSelected;
            // Any value other than Progress, including Training, selects index 0.
            if (savedTabInBalance == IDataCache.BalanceTabSelection.Progress)
            {
                BalanceTabView.SelectedIndex = 1;
            }
            else
            {
                BalanceTabView.SelectedIndex = 0;
            }
        }

        private async Task<bool> IsDeviceAppNotificationPermissionGranted()
        {
            var permStatus = await _notificationPermissionService.CheckPermissionStatus();
            return permStatus.Granted;
        }

        private async Task<bool> IsReminderEnabled()
        {
            var settings = await _cloudApi.GetUserSettings(_dataCache.Token);
            // Gives false when the settings, the reminder list or a BalanceTraining reminder is
            // missing, or when that reminder is not enabled.
            var trainingReminder = settings?.Reminders?.FirstOrDefault(x => x.ReminderType == UserReminderType.BalanceTraining);
            return trainingReminder?.Enabled == true;
        }

        private async Task ShowNoNotificationPermissionPopup()
        {
            var popup = AutoFacResolver.Resolve<SettingsDailyReminderNoPermissionView>();
            await _popupService.ShowPopupAsync(popup);
        }
        
        void TrainingTabTapped(System.Object sender, Xamarin.CommunityToolkit.UI.Views.TabTappedEventArgs e)
        {
            // Stores the choice so the next OnAppearing restores index 0.
            AutoFacResolver.Resolve<IDataCache>().BalanceTabSelected = IDataCache.BalanceTabSelection.Training;
        }

        void ProgressTabTapped(System.Object sender, Xamarin.CommunityToolkit.UI.Views.TabTappedEventArgs e)
        {
            // Stores the choice so the next OnAppearing restores index 1.
            AutoFacResolver.Resolve<IDataCache>().BalanceTabSelected = IDataCache.BalanceTabSelection.Progress;
        }
    }
}
