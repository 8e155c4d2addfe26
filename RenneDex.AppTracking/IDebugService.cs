/*
 * Contract for recording named events and exceptions, each with optional string key/value
 * properties.
 */
using System;
using System.Collections.Generic;

namespace RenneDex.AppTracking
{
    public interface IDebugService
    {
        void TrackEvent(string name);
        void TrackEvent(string name, Dictionary<string, string> properties);
        void TrackError(Exception ex);
        void TrackError(Exception ex, Dictionary<string, string> properties);
    }
}
