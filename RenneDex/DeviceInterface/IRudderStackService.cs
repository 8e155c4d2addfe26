/*
 * Wraps RudderStack analytics: tracks events and identifies users by id with optional options,
 * sets the current user, and switches the source destination asynchronously, with a test flag.
 */
using RudderStack.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenneDex.DeviceInterface
{
    public interface IRudderStackService
    {
        void TrackEvent(string userId, string eventName, Dictionary<string, object> properties, RudderOptions options = null);
        void Identify(string userId, Dictionary<string, object> traits, RudderOptions options = null);
        Task SwitchSourceDestination(bool isTest = false);
        void SetCurrentUser(string userId);
    }
}
