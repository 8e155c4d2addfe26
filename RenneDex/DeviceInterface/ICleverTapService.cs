/*
 * Declares the analytics contract each platform implements: tracking an event with an optional
 * action name and data, or with a dictionary of extra data, pushing profile updates, and disabling
 * notifications.
 */
using System.Collections.Generic;

namespace RenneDex.DeviceInterface
{
   public interface ICleverTapService
    {
        void TrackEvent(string eventStr, string eventActionName = null, object eventActionData = null);

        void TrackEvent(string eventStr, Dictionary<string, object> extraData);

        void ProfilePush(Dictionary<string, object> profileUpdate);

        void DisableNotifications();
    }
}
