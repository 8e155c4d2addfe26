/*
 * Forwards event and error tracking to the App Center SDK, with events going to Analytics and
 * exceptions to Crashes; overloads without properties pass null instead of a property map.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;

namespace RenneDex.AppTracking.AppCenter
{
    public class DebugService : IDebugService
    {
        public void TrackEvent(string name)
        {
            Analytics.TrackEvent(name, null);
        }

        public void TrackEvent(string name, Dictionary<string, string> properties)
        {
            Analytics.TrackEvent(name, properties);

        }

        public void TrackError(System.Exception ex)
        {
            // An empty attachment array means the reported error carries no attachment logs.
            Crashes.TrackError(ex, null, new ErrorAttachmentLog[] { });
        }

        public void TrackError(System.Exception ex, Dictionary<string, string> properties)
        {
            Crashes.TrackError(ex, properties, new ErrorAttachmentLog[] { });
        }
    }
}
