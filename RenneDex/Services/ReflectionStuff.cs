/*
 * Returns the app's current version string as reported by Xamarin.Essentials VersionTracking.
 */
using Xamarin.Essentials;

namespace RenneDex.Services
{
    public static class ReflectionStuff
    {
        public static string SoftwareVersion()
        {
            return VersionTracking.CurrentVersion;
        }
    }
}
