// Stand-in for RudderStack (the RudderStack .NET analytics SDK: RudderAnalytics, RudderClient, RudderConfig,
// RudderStack.Model.RudderOptions). No data plane can be reached here: each track and identify call is kept in
// memory with the write key it was sent under, where the host and tests can read it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RudderStack.Model;

namespace RudderStack.Model
{
    public class RudderOptions
    {
        public string AnonymousId { get; private set; }

        public RudderOptions SetAnonymousId(string anonymousId)
        {
            AnonymousId = anonymousId;
            return this;
        }
    }
}

namespace RudderStack
{
    public class RudderConfig
    {
        public RudderConfig(string dataPlaneUrl = "https://hosted.rudderlabs.com") => DataPlaneUrl = dataPlaneUrl;

        public string DataPlaneUrl { get; }
    }

    public class RudderCall
    {
        public string Type { get; set; }

        public string WriteKey { get; set; }

        public string UserId { get; set; }

        public string Event { get; set; }

        public IDictionary<string, object> Properties { get; set; }

        public RudderOptions Options { get; set; }

        public bool Flushed { get; set; }
    }

    public class RudderClient : IDisposable
    {
        internal RudderClient(string writeKey, RudderConfig config)
        {
            WriteKey = writeKey;
            Config = config;
        }

        public string WriteKey { get; }

        public RudderConfig Config { get; }

        public void Track(string userId, string eventName, IDictionary<string, object> properties = null, RudderOptions options = null) =>
            Record("track", userId, eventName, properties, options);

        public void Identify(string userId, IDictionary<string, object> traits = null, RudderOptions options = null) =>
            Record("identify", userId, null, traits, options);

        /// <summary>
        /// Sends nothing. It only marks this write key's recorded calls as flushed and completes at
        /// once, where the RudderStack client posts its queued events to the data plane.
        /// </summary>
        public Task FlushAsync()
        {
            lock (RudderAnalytics.Calls)
                foreach (var call in RudderAnalytics.Calls)
                    if (call.WriteKey == WriteKey)
                        call.Flushed = true;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Keeps each call in the shared Calls list, where the RudderStack client would queue it
        /// for sending to the data plane.
        /// </summary>
        void Record(string type, string userId, string eventName, IDictionary<string, object> properties, RudderOptions options)
        {
            var call = new RudderCall { Type = type, WriteKey = WriteKey, UserId = userId, Event = eventName, Properties = properties, Options = options };
            lock (RudderAnalytics.Calls)
                RudderAnalytics.Calls.Add(call);
        }
    }

    public static class RudderAnalytics
    {
        public static List<RudderCall> Calls { get; } = new List<RudderCall>();

        public static RudderClient Client { get; private set; }

        public static void Initialize(string writeKey, RudderConfig config = null)
        {
            if (Client == null)
                Client = new RudderClient(writeKey, config ?? new RudderConfig());
        }

        public static void Dispose()
        {
            Client?.Dispose();
            Client = null;
        }
    }
}
