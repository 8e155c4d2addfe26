/*
 * Answers feature-flag questions for the app from a case-insensitive dictionary of flag names to
 * booleans. Each accessor looks up one key in FeatureFlags; a missing key reads as off, except for
 * IsRefreshUserTurnedOn, which reads as on. Init fetches the system flags from the cloud API into
 * the separate _systemFeatureFlags field, which none of the accessors here read. Accessors
 * recompute on every call, so a flag added to or changed in FeatureFlags takes effect on the next
 * read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenneDex.Services
{
    public static class FeatureFlagsStore
    {
        #region Flag keys
        
        /// <summary>
        /// These are the keys as stored in the flag dictionaries. Lookups ignore case, so a key
        /// sent as "program.bladder" still matches Bladder.
        /// </summary>
        private const string AppLoggingVerbose = "IsAppLoggingVerbose";
        private const string RefreshUserTurnedOn = "IsRefreshUserTurnedOn";
        private const string HideLocalNotifications = "HideLocalAppNotifications";
        private const string FallsClarityEnabled = "FallsClarityEnabled";
        private const string EventTrackingDisabled = "DisableEventTracking";
        private const string MultiLanguageEnabled = "App.MultiLanguageEnabled";
        private const string Branelin9Enabled = "Onboarding.N9FlowEnabled";
        private const string Bladder = "Program.Bladder";
        private const string AppSharing = "Feature.AppSharing";
        private const string GameScarcity = "Experiment.GameScarcity.2023Q4";
        private const string TestReminder = "QA.TestReminder";
        private const string RudderStackToAppCenterEnabled = "App.RudderStackEventToAppCenter";
        private const string NewOnboarding = "Onboarding.NewOnboarding";
        private const string ShowAdditionalSTEADIQuestions = "STEADI.ShowAdditionalQuestions";
        private const string SkipAdditionalSTEADIQuestions = "STEADI.SkipAdditionalQuestions";
        private const string NewCategoryExperience = "Training.NewCategoryExperience";

        #endregion

        #region Feature Flags data

        /// <summary>
        /// Null until Init completes; each call to Init replaces the whole dictionary with the
        /// API's result.
        /// </summary>
        private static Dictionary<string, bool> _systemFeatureFlags;

        #endregion

        /// <summary>
        /// Loads the system feature flags from the cloud API
        /// </summary>
        public static async Task Init()
        {
            _systemFeatureFlags = await AutoFacResolver.Resolve<BranelinCloudAPI>().GetSystemFeatureFlags();
        }

        #region NEW Flags 

        /// <summary>
        /// The OrdinalIgnoreCase comparer makes lookups independent of the key's casing. The
        /// property is get-only, so flags are added to this one instance rather than the dictionary
        /// being swapped.
        /// </summary>
        public static Dictionary<string, bool> FeatureFlags { get; } = new(StringComparer.OrdinalIgnoreCase);

        #endregion

        /// <summary>
        /// TryGetValue combined with &amp;&amp; means an absent key and a stored false both give
        /// false.
        /// </summary>
        public static bool IsAppLoggingVerbose
            => FeatureFlags.TryGetValue(AppLoggingVerbose, out var flag) && flag;

        public static bool IsRefreshUserTurnedOn
        {
            get
            {
                // Always on by default
                var flag = true;
                // Unlike the other flags, this one defaults to true. An absent key returns true,
                // while a present key returns its stored value; for example, a stored false
                // switches refresh off.
                if (FeatureFlags.ContainsKey(RefreshUserTurnedOn))
                {
                    FeatureFlags.TryGetValue(RefreshUserTurnedOn, out flag);
                    return flag;
                }
                return  flag;
            }
        }

        public static bool IsHideLocalNotifications
            => FeatureFlags.TryGetValue(HideLocalNotifications, out var flag) && flag;

        public static bool IsTestReminderEnabled
            => FeatureFlags.TryGetValue(TestReminder, out var flag) && flag;

        public static bool IsFallsClarityEnabled
            => FeatureFlags.TryGetValue(FallsClarityEnabled, out var flag) && flag;

        public static bool IsEventTrackingDisabled
            => FeatureFlags.TryGetValue(EventTrackingDisabled, out var flag) && flag;

        public static bool IsMultiLanguageEnabled
            => FeatureFlags.TryGetValue(MultiLanguageEnabled, out var flag) && flag;

        public static bool IsN9FlowEnabled
            => FeatureFlags.TryGetValue(Branelin9Enabled, out var flag) && flag;

        public static bool IsBladderEnabled
            => FeatureFlags.TryGetValue(Bladder, out var flag) && flag;

        public static bool IsAppSharingEnabled
            => FeatureFlags.TryGetValue(AppSharing, out var flag) && flag;

        public static bool IsGameScarcityEnabled
            => FeatureFlags.TryGetValue(GameScarcity, out var flag) && flag;

        public static bool IsRudderToAppCenterEnabled
            => FeatureFlags.TryGetValue(RudderStackToAppCenterEnabled, out var flag) && flag;

        // Methods rather than properties: the state machines take them as transition guards.
        public static bool IsNewOnboarding()
            => FeatureFlags.TryGetValue(NewOnboarding, out var flag) && flag;

        /// <summary>
        /// Follows the same missing-means-false rule as the properties. Both STEADI flags are read
        /// independently, so both can be true at once.
        /// </summary>
        public static bool IsShowAdditionalSTEADIQuestions()
            => FeatureFlags.TryGetValue(ShowAdditionalSTEADIQuestions, out var flag) && flag;

        public static bool IsSkipAdditionalSTEADIQuestions()
            => FeatureFlags.TryGetValue(SkipAdditionalSTEADIQuestions, out var flag) && flag;

        public static bool IsNewCategoryExperience()
            => FeatureFlags.TryGetValue(NewCategoryExperience, out var flag) && flag;
    }
}
