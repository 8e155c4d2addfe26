using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace RenneDex.AppTracking.AppCenter {
    public class EventService : IEventService {

        public void TrackEvent(string name) {
            Analytics.TrackEvent(name);
        }

        public void TrackEvent(string name, Dictionary<string, string> properties) {
            Analytics.TrackEvent(name, properties);
        }

        public void TrackError(Exception ex) {
            Crashes.TrackError(ex);
        }

        public void TrackError(Exception ex, Dictionary<string, string> properties) {
            Crashes.TrackError(ex, properties);
        }

    }
}
