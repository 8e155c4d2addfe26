/*
 * Enums for eligibility match results, subscription status and channel, and reminder kinds. The
 * two subscription enums serialize through Json.NET as names instead of numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RenneDex.Models.BranelinAPI
{
    public enum UserEligibilityMatchType
    {
        Normal,
        Preliminary,
        Confirmed,
        Multiple,
        None,
        Mismatch,
        /// <summary>
        /// Fixed at 100, apart from the other members, which run 0 to 5.
        /// </summary>
        UnknownEmail = 100
    };

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SubscriptionStatus
    {
        Unknown,
        Subscribed,
        Unsubscribed,
        OptedIn,
        /// <summary>
        /// None is an alias of Unknown, so both are 0.
        /// </summary>
        None = Unknown
    }


    [JsonConverter(typeof(StringEnumConverter))]
    public enum SubscriptionChannel
    {
        Unknown,
        Email,
        Sms,
        Push,
    }


    public enum UserReminderType
    {
        BalanceTraining = 1,
        BladderTraining = 2
    }
}
