/*
 * Sends analytics events through the RudderStack service, tagging each with the cached signed-in
 * user's id or, when none is known, with an anonymous id kept in device preferences. TrackEvent
 * checks a feature flag first and then resolves the data cache on every call, so the choice of
 * identity follows the cache at that moment. Errors are routed to the debug service instead.
 */
using Xamarin.Essentials;
using RenneDex.DataAccess.Services;
using RenneDex.DeviceInterface;
using RudderStack.Model;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RenneDex.AppTracking;

namespace RenneDex.Services
{
    public class AnalyticsEventService : IEventService
    {
        public const string AppLinkTapped = "app_link_tapped";
        public const string AppScreenViewed = "app_screen_viewed";
        public const string NotificationOpened = "app_notification";

        //Save anonymous id as a preference
        private const string AnonymousId = "AnonymousId";
        private readonly IRudderStackService _rudderStackService;

        public AnalyticsEventService()
        {
            _rudderStackService = DependencyService.Get<IRudderStackService>();
        }

        public string GetServiceId()
        {
            // The new GUID is only a default: once the value is stored, the same id is returned on
            // later calls and later app launches.
            string uniqueId = Preferences.Get(AnonymousId, Guid.NewGuid().ToString());
            Preferences.Set(AnonymousId, uniqueId);
            return uniqueId;
        }

        public void TrackEvent(string eventStr, Dictionary<string, object> extraData)
        {
            if (FeatureFlagsStore.IsEventTrackingDisabled)
            {
                return;
            }

            IDataCache cache = AutoFacResolver.Resolve<IDataCache>();
            if (cache.Me?.Id == null)
            {
                var rudderOptions = new RudderOptions();
                rudderOptions.SetAnonymousId(GetServiceId());
                // Anonymous events pass an empty user id and carry the identity in the options
                // instead.
                _rudderStackService.TrackEvent(string.Empty, eventStr, extraData, rudderOptions);
                return;
            }

            _rudderStackService.TrackEvent(cache.Me.Id, eventStr, extraData, null);
        }

        public void SetCurrentUser(string userId)
        {
            _rudderStackService.SetCurrentUser(userId);
        }

        // Errors are not analytics events: they go to the debug (crash) service.
        public void TrackError(Exception ex, Dictionary<string, string> properties)
        {
            AutoFacResolver.Resolve<IDebugService>().TrackError(ex, properties);
        }
    }
}
