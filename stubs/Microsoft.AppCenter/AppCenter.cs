// Stand-in for Microsoft.AppCenter (the AppCenter SDK, not served here): with no AppCenter
// service to send to, each call is kept in memory where the host and tests can read it.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }
        public static string UserId { get; private set; }
        public static IReadOnlyList<Type> Services { get; private set; } = Array.Empty<Type>();

        /// <summary>
        /// Only stores the secret and the service types; the real AppCenter.Start also configures
        /// the SDK and starts each service, which then sends its data.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services = services;
        }

        public static void SetUserId(string userId) => UserId = userId;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static List<(string Name, IDictionary<string, string> Properties)> Events { get; } = new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events) Events.Add((name, properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
    }

    public static class Crashes
    {
        public static List<(Exception Error, IDictionary<string, string> Properties)> Errors { get; } = new List<(Exception, IDictionary<string, string>)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            lock (Errors) Errors.Add((exception, properties));
        }
    }
}
