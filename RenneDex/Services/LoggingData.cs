/*
 * Static, process-wide holder of a log string and device accessibility and permission flags, each
 * default-valued (null or false) until set.
 */
namespace RenneDex.Services
{
    public static class LoggingData
    {
        public static string Log { get; set; }

        public static bool NotificationPermissionOff { get; set; }

        public static bool FontScaled { get; set; }

        public static bool HighContrastText { get; set; }

        public static bool HighContrastDetectFailed { get; set; }
    }
}
