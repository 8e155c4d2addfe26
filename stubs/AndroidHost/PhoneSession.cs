// Part of the phone host (no phone here): plays the phone and its user around the app. It starts the API stand-in
// and points the phone's network at it, launches MainActivity as Android does, pumps Forms' main loop, and turns a
// user's actions (tap, type, pick, answer, back, deep link, reboot, time passing, notification tap) into what the
// phone would deliver to the app. No app logic lives here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using RenneDex.CloudApi;
using RenneDex.Droid;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FormsPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace RenneDex.AndroidHost
{
    public sealed partial class PhoneSession
    {
        private static CloudApiServer server;
        private readonly List<string> osLog = new List<string>(), flashes = new List<string>();
        private int launcherSeen, emailSeen, shareSeen, urisSeen, clipboardSeen, settingsSeen, reviewsSeen;
        private string seen;
        private readonly HashSet<int> notificationsSeen = new HashSet<int>();
        private readonly HashSet<long> alarmsSeen = new HashSet<long>();

        private PhoneSession() { }

        public static CloudApiServer Server => server;

        /// <summary>Starts the API stand-in (once per process) on 127.0.0.1, points the phone's network at it, and
        /// launches the app as the OS does, with a deep link when one is given.</summary>
        public static PhoneSession Start(int? port = null, string deepLink = null)
        {
            StartServer(port ?? CloudApiServer.PortFromSetting());
            // A new start of the app's process: nothing of an earlier one is left open.
            ClosePopups();
            FormsPlatform.Alerts.Clear();
            FormsPlatform.ActionSheets.Clear();
            FormsPlatform.Prompts.Clear();
            var session = new PhoneSession();
            Phone.UserGrants = session.AnswerPermission;
            var intent = deepLink == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(deepLink));
            Android.App.Activity.Launch<MainActivity>(intent);
            session.Settle();
            return session;
        }

        /// <summary>Starts the API stand-in once per process (port 0: a free one), points Flurl at it and its clock at the phone's.</summary>
        public static CloudApiServer StartServer(int port)
        {
            if (server == null)
            {
                server = Task.Run(() => CloudApiServer.StartAsync(port)).GetAwaiter().GetResult();
                FlurlLoopback.Redirect(server.Port);
                ApiStore.Clock = () => SystemClock.Now;
            }
            return server;
        }

        public static Android.App.Application Phone => Android.App.Application.Instance;

        /// <summary>Runs the main loop until it is idle, no request is on its way and the screen has stopped changing,
        /// or a time limit passes.</summary>
        public void Settle(TimeSpan? limit = null)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            string last = null, lastShape = null;
            int quiet = 0, ticking = 0;
            while (clock.Elapsed < (limit ?? TimeSpan.FromSeconds(20)))
            {
                var ran = Looper.MainLooper.Pump();
                var now = Look();
                var popup = PopupNavigation.Instance.PopupStack.Count > 0;
                quiet = FlurlLoopback.InFlight == 0 && ran == 0 && now == last ? quiet + 1 : 0;
                NoteFlashes(now, last);
                // A screen kept busy only by a repeating timer (a game's ticker, a countdown) stays as it is but for its
                // numbers; it is settled too, so that timed phases don't run out while the host waits.
                var shape = System.Text.RegularExpressions.Regex.Replace(now, "[0-9]", "");
                ticking = FlurlLoopback.InFlight == 0 && !popup && shape == lastShape ? ticking + 1 : 0;
                (last, lastShape) = (now, shape);
                // A popup in front (a spinner while the app works) is given longer to go.
                if (quiet >= (popup ? 25 : 8) || ticking >= 25)
                {
                    return;
                }
                Thread.Sleep(60);
            }
        }

        // A picture that lights up in its frame (Simon's flashes) or shows in a board's cell (a card turned up) is noted in
        // the order it came, without its number (which moves as others show); those gone again by the time the screen is
        // printed are printed below it.
        private void NoteFlashes(string now, string last)
            => flashes.AddRange(now.Split(Environment.NewLine).Select(l => Regex.Replace(l.Trim(), @"^\[#\d+\] ", ""))
                .Where(l => (l.StartsWith("picture") && l.Contains(" on ") || Regex.IsMatch(l, "^picture (?!at row ).* at row ")) && last?.Contains(l) == false));

        /// <summary>The main loop runs on while the user looks at the screen, as a phone's never stops; what lights up
        /// meanwhile is noted.</summary>
        public void RunOn()
        {
            if (Looper.MainLooper.Pump() > 0)
            {
                var now = Look();
                NoteFlashes(now, seen);
                seen = now;
            }
        }

        private static string Look()
        {
            try
            {
                return ScreenReader.Print(ScreenReader.Read());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>The screen as text: the page in front and its visible elements, open alerts and action sheets, and
        /// what the app asked the phone for since the last look.</summary>
        public string Screen()
        {
            // Once the app has quit (its activity finished) or its process ended, the phone shows its home screen.
            var lines = new List<string> { Phone.CurrentActivity == null ? "== the phone's home screen (the app is closed)" : ScreenReader.Print(ScreenReader.Read()) };
            seen = lines[0];
            foreach (var alert in FormsPlatform.Alerts)
            {
                lines.Add($"!! alert: {alert.Title} | {alert.Message} | [{alert.Accept}]" + (alert.Cancel == null ? "" : $" [{alert.Cancel}]"));
            }
            foreach (var sheet in FormsPlatform.ActionSheets)
            {
                lines.Add($"!! choose: {sheet.Title} | " + string.Join(" ", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).Select(b => $"[{b}]")));
            }
            foreach (var prompt in FormsPlatform.Prompts)
            {
                lines.Add($"!! prompt: {prompt.Title} | {prompt.Message} | [{prompt.Accept}] [{prompt.Cancel}]");
            }
            CollectOsRequests();
            lines.AddRange(flashes.Where(l => !lines[0].Contains(l)).Select(l => "~ lit for a moment: " + l));
            flashes.Clear();
            lines.AddRange(osLog.Select(l => "os: " + l));
            osLog.Clear();
            return string.Join(Environment.NewLine, lines);
        }

        private void CollectOsRequests()
        {
            foreach (var uri in Xamarin.Essentials.Launcher.Opened.Skip(launcherSeen)) { osLog.Add($"opened {uri}"); launcherSeen++; }
            foreach (var uri in FormsPlatform.OpenedUris.Skip(urisSeen)) { osLog.Add($"opened {uri}"); urisSeen++; }
            foreach (var mail in Xamarin.Essentials.Email.Composed.Skip(emailSeen)) { osLog.Add($"e-mail to {string.Join(",", mail.To ?? new List<string>())}: {mail.Subject} | {mail.Body}"); emailSeen++; }
            foreach (var text in Xamarin.Essentials.Clipboard.Copied.Skip(clipboardSeen)) { osLog.Add($"copied to the clipboard: {text}"); clipboardSeen++; }
            for (; settingsSeen < Xamarin.Essentials.AppInfo.SettingsShown; settingsSeen++) { osLog.Add("the app's settings screen opened"); }
            foreach (var shared in Xamarin.Essentials.Share.Requests.Skip(shareSeen)) { osLog.Add($"shared {shared.Title}: {shared.Text}"); shareSeen++; }
            foreach (var _ in ((Plugin.StoreReview.StoreReviewImplementation)Plugin.StoreReview.CrossStoreReview.Current).Requests.Skip(reviewsSeen)) { osLog.Add("store review requested (the prompt closed with no review)"); reviewsSeen++; }
            foreach (var notification in Phone.NotificationManager.Posted.Where(n => notificationsSeen.Add(n.Id)))
            {
                osLog.Add($"notification {notification.Id} posted: {notification}");
            }
            foreach (var alarm in Phone.AlarmManager.Pending.Where(a => alarmsSeen.Add(a.TriggerAtMillis)))
            {
                osLog.Add($"alarm set for {alarm.When.ToLocalTime():yyyy-MM-dd HH:mm}");
            }
        }

        private List<ScreenItem> Items() => Phone.CurrentActivity == null ? new List<ScreenItem>() : ScreenReader.Read();

        private ScreenItem Require(string text, Func<ScreenItem, bool> where = null, int nth = 1)
            => WaitFor(() => ScreenReader.Find(Items(), text, where, nth)) ?? throw new InvalidOperationException($"Nothing on the screen reads \"{text}\"" + (nth > 1 ? $" {nth} times." : "."));

        /// <summary>A user waits a moment for what is still coming onto the screen.</summary>
        private static T WaitFor<T>(Func<T> look) where T : class
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            T found;
            while ((found = look()) == null && clock.Elapsed < TimeSpan.FromSeconds(5))
            {
                Looper.MainLooper.Pump();
                Thread.Sleep(50);
            }
            return found;
        }

        /// <summary>The field whose placeholder or title is the text, or the first such field after a label that reads it.</summary>
        private T Field<T>(string field) where T : Element
        {
            var items = WaitFor(() => Items() is var all && ScreenReader.Find(all, field) != null ? all : null)
                        ?? throw new InvalidOperationException($"No field \"{field}\" on the screen.");
            if (ScreenReader.Find(items, field, i => i.Element is T)?.Element is T named)
            {
                return named;
            }
            var label = ScreenReader.Find(items, field);
            return items.Skip(items.IndexOf(label)).Select(i => i.Element).OfType<T>().FirstOrDefault()
                ?? throw new InvalidOperationException($"No field after \"{field}\".");
        }

        /// <summary>Taps the element that shows the text: a button, a tab, a list item, or whatever a tap gesture sits on;
        /// "text #n" taps the n-th of those that read it.</summary>
        public void Tap(string text)
        {
            var nth = System.Text.RegularExpressions.Regex.Match(text, @"^(?<text>.*\S)\s+#(?<n>\d+)$");
            var item = Require(nth.Success ? nth.Groups["text"].Value : text, i => i.TapAction != null || ScreenReader.TapOf(i.Element) != null,
                nth.Success ? int.Parse(nth.Groups["n"].Value) : 1);
            (item.TapAction ?? ScreenReader.TapOf(item.Element))();
            Settle();
        }

        /// <summary>Types into the entry whose placeholder is the text, or the first entry after a label that reads it.</summary>
        public void Type(string field, string text)
        {
            var target = Field<InputView>(field);
            target.Focus();
            target.Text = text;
            (target as Entry)?.SendCompleted();
            target.Unfocus();
            Settle();
        }

        /// <summary>Picks an option in the picker with that title or after that label, a date (yyyy-MM-dd) in a date picker,
        /// a time (HH:mm) in a time picker, or a number on a slider.</summary>
        public void Pick(string field, string option)
        {
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            if (DateTime.TryParseExact(option, "yyyy-MM-dd", invariant, System.Globalization.DateTimeStyles.None, out var date))
            {
                Field<DatePicker>(field).Date = date;
                Settle();
                return;
            }
            if (DateTime.TryParseExact(option, "HH:mm", invariant, System.Globalization.DateTimeStyles.None, out var time))
            {
                Field<TimePicker>(field).Time = time.TimeOfDay;
                Settle();
                return;
            }
            if (double.TryParse(option, System.Globalization.NumberStyles.Float, invariant, out var value) && Items().Any(i => i.Element is Slider))
            {
                Field<Slider>(field).Value = value;
                Settle();
                return;
            }
            var picker = Field<Picker>(field);
            var options = picker.Items.ToArray();
            var index = Array.FindIndex(options, o => string.Equals(o, option, StringComparison.OrdinalIgnoreCase));
            picker.SelectedIndex = index >= 0 ? index : Array.FindIndex(options, o => o.IndexOf(option, StringComparison.OrdinalIgnoreCase) >= 0);
            Settle();
        }

        /// <summary>Answers the open alert, action sheet or prompt with the button that reads the text (a prompt's
        /// answer is its text when no button reads it).</summary>
        public void Answer(string text)
        {
            bool Is(string button) => string.Equals(button, text, StringComparison.OrdinalIgnoreCase);
            var alert = FormsPlatform.Alerts.LastOrDefault();
            var sheet = FormsPlatform.ActionSheets.LastOrDefault();
            var prompt = FormsPlatform.Prompts.LastOrDefault();
            if (alert != null && (Is(alert.Accept) || Is(alert.Cancel)))
            {
                FormsPlatform.Alerts.Remove(alert);
                alert.SetResult(Is(alert.Accept));
            }
            else if (sheet != null)
            {
                FormsPlatform.ActionSheets.Remove(sheet);
                sheet.SetResult(sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).FirstOrDefault(Is) ?? sheet.Cancel);
            }
            else if (prompt != null)
            {
                FormsPlatform.Prompts.Remove(prompt);
                prompt.SetResult(Is(prompt.Cancel) ? null : text);
            }
            else
            {
                throw new InvalidOperationException($"No alert offers \"{text}\".");
            }
            Settle();
        }

        /// <summary>The back button: an open keyboard takes it first (the entry loses the focus), then an open popup,
        /// then the activity.</summary>
        public void Back()
        {
            var focused = Items().Select(i => i.Element).OfType<InputView>().FirstOrDefault(v => v.IsFocused);
            if (focused != null)
            {
                focused.Unfocus();
                Settle();
                return;
            }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.PopAsync();
                }
            }
            else
            {
                Phone.CurrentActivity?.PressBack();
            }
            Settle();
        }

        /// <summary>Opens a link as the phone does when the user follows it to the app.</summary>
        public void OpenLink(string uri)
        {
            Phone.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
            Settle();
        }

        /// <summary>Restarts the phone (the app's process ends, boot broadcast) and runs the jobs it schedules.</summary>
        public void Reboot()
        {
            ClosePopups();
            Phone.Reboot();
            osLog.Add("the phone restarted");
            alarmsSeen.Clear();
            notificationsSeen.Clear();
            Looper.MainLooper.RunUntil(Phone.JobScheduler.RunJobsAsync());
            Settle();
        }

        /// <summary>Lets time pass on the phone's clock (the API stand-in's too): timers run, due jobs run, due alarms fire.</summary>
        public void Wait(TimeSpan time)
        {
            Looper.MainLooper.Advance(time);
            Looper.MainLooper.RunUntil(Phone.JobScheduler.RunJobsAsync());
            Phone.AlarmManager.DeliverDue();
            Settle();
        }

        /// <summary>The user taps a posted notification (the newest when no id is given).</summary>
        public void TapNotification(int? id = null)
        {
            var notification = id == null ? Phone.NotificationManager.Posted.LastOrDefault() : Phone.NotificationManager.Posted.FirstOrDefault(n => n.Id == id);
            if (notification == null)
            {
                throw new InvalidOperationException("No notification is posted.");
            }
            Phone.NotificationManager.Tap(notification.Id);
            Settle();
        }
    }
}
