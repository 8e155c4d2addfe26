// Part of the phone host (no phone here): what the phone does around the app's life. The user leaves the app for the
// home screen and comes back by its icon, Android ends its process in the background, the network goes off and on,
// the display settings change for the next start, a push message's link is opened the way Braze opens it, the user
// answers permission requests, moves the phone (its accelerometer) and taps beside a popup.
using System;
using System.Globalization;
using System.Linq;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace RenneDex.AndroidHost
{
    public sealed partial class PhoneSession
    {
        private bool grantPermissions = true;

        /// <summary>The user goes to the home screen: the app goes to the background (OnPause, OnStop; Forms' OnSleep).</summary>
        public void Home()
        {
            Phone.GoHome();
            osLog.Add("home screen: the app is in the background");
            Settle();
        }

        /// <summary>The user taps the app's icon: the app comes back from the background (OnRestart, OnStart, OnResume;
        /// Forms' OnResume), is made again with its saved state in a new process after Android ended it, or starts.</summary>
        public void TapAppIcon()
        {
            Phone.TapAppIcon();
            Settle();
        }

        /// <summary>Android ends the app's process in the background; its saved state (OnSaveInstanceState) is kept for
        /// when the user comes back.</summary>
        public void EndProcess()
        {
            Phone.GoHome();
            var saved = Phone.CurrentActivity?.SavedState?.KeySet() ?? Array.Empty<string>();
            ClosePopups();
            Phone.EndProcessInBackground();
            osLog.Add($"Android ended the app's process, keeping its saved state: {string.Join(", ", saved)}");
            Settle();
        }

        /// <summary>Turns the phone's network on or off (requests fail while it is off).</summary>
        public void Network(string state)
        {
            var on = state == "on" ? true : state == "off" ? false : throw new FormatException("network on|off");
            Connectivity.SetNetworkAccess(on ? NetworkAccess.Internet : NetworkAccess.None);
            osLog.Add($"network {state}");
            Settle();
        }

        /// <summary>Sets how the user answers the app's next permission requests (allow or deny).</summary>
        public void Permissions(string answer)
        {
            grantPermissions = answer == "grant" ? true : answer == "deny" ? false : throw new FormatException("permissions deny|grant");
            osLog.Add($"the user will {answer} the app's permission requests");
        }

        // The user answers Android's permission dialog.
        private bool AnswerPermission(string permission)
        {
            osLog.Add($"the app asked for the permission {permission}: {(grantPermissions ? "allowed" : "denied")}");
            return grantPermissions;
        }

        /// <summary>The phone's accelerometer reads x, y and z (in g), as when the user moves or shakes it.</summary>
        public void Accelerometer(string reading)
        {
            // The phone's main thread has run on meanwhile (a sensor the app started while the host waited is on).
            Looper.MainLooper.Pump();
            var g = reading.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (g.Length != 3)
            {
                throw new FormatException("accelerometer <x> <y> <z>");
            }
            osLog.Add($"accelerometer read {reading}" + (Xamarin.Essentials.Accelerometer.IsMonitoring ? "" : " (no app watches it)"));
            Xamarin.Essentials.Accelerometer.SendReading(g[0], g[1], g[2]);
            Settle();
        }

        /// <summary>The user taps beside the popup in front (Rg.Plugins.Popup's background click).</summary>
        public void TapOutside()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? throw new InvalidOperationException("No popup is open.");
            Looper.MainLooper.RunUntil(popup.SendBackgroundClick());
            Settle();
        }

        /// <summary>Sets the phone's font scale and high-contrast text, which the app reads when it next starts.</summary>
        public void Display(string settings)
        {
            var parts = settings.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Phone.Configuration.FontScale = float.Parse(parts[0], CultureInfo.InvariantCulture);
            Phone.AccessibilityManager.HighTextContrast = parts.Length > 1 && parts[1] == "high-contrast";
            osLog.Add($"display: font scale {Phone.Configuration.FontScale}, high-contrast text {(Phone.AccessibilityManager.HighTextContrast ? "on" : "off")}");
        }

        /// <summary>The user opens a push message with a link; Braze hands the link to its deep link handler.</summary>
        public void PushLink(string uri)
        {
            Com.Braze.Braze.OpenPushLink(Phone, uri);
            Settle();
        }

        private static void ClosePopups()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Looper.MainLooper.RunUntil(PopupNavigation.Instance.PopAllAsync(false));
            }
        }
    }
}
