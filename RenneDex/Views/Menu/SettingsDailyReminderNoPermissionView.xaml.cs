/*
 * A popup page shown when notification permission is missing; it logs a screen-view event each
 * time it appears and offers three exits. Opening settings closes the popup and then asks the
 * platform notification service to open the device notification settings. The close icon only
 * closes the popup, and the support link opens a mail address without closing it.
 */
using System;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.AppTracking;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Effects;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsDailyReminderNoPermissionView : PopupPage
    {
        public SettingsDailyReminderNoPermissionView()
        {
            InitializeComponent();
            try
            {
                // If the icon fails to load, the popup still opens and the tap handler below is
                // still attached.
                SVGServices.LoadImageFromFile(XSvgControl, "RenneDex.Graphics.X.svg", Color.Black);

            }
            catch
            {
                // ignored
            }
            XSvgControl.AssignOnTappedHandler(XSvgImage_OnTapped);
        }

        protected override void OnAppearing()
        {
            AutoFacResolver.Resolve<IEventService>().TrackEvent("app_screen_viewed", new System.Collections.Generic.Dictionary<string, object>() { { "name", "permission instruction" } });
            base.OnAppearing();
        }

        async void OpenSettingsButton_OnClicked(object sender, EventArgs e)
        {
            // Awaiting the removal takes the popup off the stack before device settings open.
            await PopupNavigation.Instance.RemovePageAsync(this);
            DependencyService.Get<DeviceInterface.INotificationPermissionService>().NavigateToDeviceNotificationSettings();
        }

        async void EmailSupport_OnTapped(object sender, EventArgs e)
        {
            // The address comes from the support email resource, prefixed with the mailto scheme.
            await BranelinUtils.LaunchEmail($"mailto:{AppResources.SupportEmail}", null);
        }

        async void XSvgImage_OnTapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
