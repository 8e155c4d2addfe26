using System;
using System.Collections.Generic;

namespace RenneDex.AppTracking
{
    public interface IEventService
    {
        void TrackEvent(string eventStr, Dictionary<string, object> extraData);
        void TrackError(Exception ex, Dictionary<string, string> properties);
        string GetServiceId();
        void SetCurrentUser(string userId);
    }
}
