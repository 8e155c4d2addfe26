/*
 * Sends named analytics events and handled exceptions to App Center, and remembers the current
 * user id. SetCurrentUser stores the id and also hands it to App Center. GetServiceId returns the
 * stored id, which is null until SetCurrentUser is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace RenneDex.AppTracking.AppCenter {
    public class EventService : IEventService {
        private string _userId;

        public void TrackEvent(string name) {
            Analytics.TrackEvent(name);
        }

        public void TrackEvent(string name, Dictionary<string, string> properties) {
            Analytics.TrackEvent(name, properties);
        }

        public void TrackEvent(string name, Dictionary<string, object> properties) {
            // Each value becomes its ToString text and null values stay null; a null dictionary is
            // passed on as null.
            Analytics.TrackEvent(name, properties?.ToDictionary(p => p.Key, p => p.Value?.ToString()));
        }

        public string GetServiceId() {
            return _userId;
        }

        public void SetCurrentUser(string userId) {
            _userId = userId;
            Microsoft.AppCenter.AppCenter.SetUserId(userId);
        }

        public void TrackError(Exception ex) {
            Crashes.TrackError(ex);
        }

        public void TrackError(Exception ex, Dictionary<string, string> properties) {
            Crashes.TrackError(ex, properties);
        }

    }
}
