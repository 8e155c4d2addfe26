using System.Threading.Tasks;

namespace RenneDex.DeviceInterface
{
    /// <summary>
    /// Defines a service to handle notification permission requests and status checks.
    /// </summary>
    public interface INotificationPermissionService
    {
        /// <summary>
        /// Requests permission to send notifications from the device.
        /// </summary>
        /// <returns>
        /// A task whose result indicates whether the request has been accepted by the user or not. If the permission has
        /// already been accepted or denied, this method will simply return the current permission state.
        /// </returns>
        Task<bool> RequestNotificationPermission();

        /// <summary>
        /// Checks the status of the current app's notification permissions that we can send them if needed.
        /// </summary>
        /// <returns>
        /// A task whose result indicates whether a notification permission request has been granted or not.
        /// </returns>
        Task<StatusResult> CheckPermissionStatus();

        /// <summary>
        /// Clears the badge count that can also be shown on an app icon for unviewed notifications.
        /// </summary>
        void ClearBadgeCount();

        /// <summary>
        /// This service checks whether device OS Power Saving Mode is on or not.
        /// </summary>
        /// <returns>
        /// Boolean value indicating that the device OS Power Saving Mode is on or not.
        /// </returns>
        bool IsPowerSaveModeOn();

        /// <summary>
        /// Navigates to device notification settings.
        /// </summary>
        void NavigateToDeviceNotificationSettings();

        /// <summary>
        /// Represents the status of a notification permission request.
        /// </summary>
        public struct StatusResult
        {
            /// <summary>
            /// Gets or sets a value indicating if the permissions requested by this app have been granted.
            /// </summary>
            public bool Granted { get; set; }

            /// <summary>
            /// Gets or sets the reason code for permission.
            /// </summary>
            public ResultReason Reason { get; set; }
        }

        /// <summary>
        /// Represents reasons the state of permission a user has granted for notifications.
        /// </summary>
        public enum ResultReason
        {
            /// <summary>
            /// Permission has been granted.
            /// </summary>
            Granted,

            /// <summary>
            /// Permission has been denied.
            /// </summary>
            Denied,

            /// <summary>
            /// The reason for permission state is not known.
            /// </summary>
            Unknown,

            /// <summary>
            /// The user has not been asked yet, so the state is not known.
            /// </summary>
            NotPrompted = Unknown
        }
    }
}
