/*
 * Contract for analytics events, errors and the current user's id. Its default text-properties
 * overload copies each value into an object dictionary and forwards to the object-typed
 * TrackEvent, passing null through.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenneDex.AppTracking
{
    public interface IEventService
    {
        void TrackEvent(string eventStr, Dictionary<string, object> extraData);

        // Events whose data the screens give as text.
        void TrackEvent(string eventStr, Dictionary<string, string> properties) =>
            TrackEvent(eventStr, properties?.ToDictionary(p => p.Key, p => (object)p.Value));
        void TrackError(Exception ex, Dictionary<string, string> properties);
        string GetServiceId();
        void SetCurrentUser(string userId);
    }
}
