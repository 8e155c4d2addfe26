// Stand-in for Android.App of Mono.Android (no Android here): activities and their lifecycle, the application
// process, and the OS services the head uses, each keeping what the OS would keep (channels, posted notifications,
// alarms by request code, scheduled jobs, permission answers, started activities) where a host and tests can see and
// drive it: Activity.Launch, Application.SendBroadcast/Reboot/GoHome/EndProcessInBackground/TapAppIcon,
// AlarmManager.DeliverDue, JobScheduler.RunJobsAsync.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        private readonly List<Application.IActivityLifecycleCallbacks> lifecycleCallbacks = new List<Application.IActivityLifecycleCallbacks>();

        public Intent Intent { get; set; }
        public Application Application => Application.Instance;
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }
        public bool IsResumed { get; private set; }
        public bool IsStopped { get; private set; }
        /// <summary>What the activity saved when it last stopped; Android makes it again with this after ending the process.</summary>
        public Bundle SavedState { get; private set; }

        public void RegisterActivityLifecycleCallbacks(Application.IActivityLifecycleCallbacks callback) => lifecycleCallbacks.Add(callback);

        public void Finish() { IsFinishing = true; Application.Instance.OnActivityFinished(this); }
        public void FinishAndRemoveTask() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState) => Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnStop() { }
        protected virtual void OnResume() => Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        private void Dispatch(Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in lifecycleCallbacks.Concat(Application.Instance.LifecycleCallbacks).ToList())
            {
                call(callback);
            }
        }

        // What the OS does to an activity.

        /// <summary>Creates the activity the way the OS does: attach, OnCreate, OnStart, OnRestoreInstanceState (when
        /// there is saved state), OnResume.</summary>
        public static TActivity Launch<TActivity>(Intent intent = null, Bundle savedInstanceState = null) where TActivity : Activity
            => (TActivity)Launch(typeof(TActivity), intent, savedInstanceState);

        public static Activity Launch(Type type, Intent intent = null, Bundle savedInstanceState = null)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent ?? new Intent(Intent.ActionMain);
            activity.AttachBaseContext(Application.Instance);
            Application.Instance.CurrentActivity = activity;
            activity.OnCreate(savedInstanceState);
            activity.OnStart();
            if (savedInstanceState != null)
            {
                activity.OnRestoreInstanceState(savedInstanceState);
            }
            activity.Resume();
            return activity;
        }

        public void Resume() { Application.Instance.CurrentActivity = this; OnResume(); IsResumed = true; }
        public void Pause() { OnPause(); IsResumed = false; }
        public void Stop() { OnStop(); IsStopped = true; SavedState = SaveState(); }

        /// <summary>A new intent for a single-top activity that is already running.</summary>
        public void DeliverNewIntent(Intent intent)
        {
            if (IsResumed)
            {
                Pause();
            }
            Restart(intent);
        }

        /// <summary>The activity comes in front again: a stopped one restarts (OnRestart, OnStart), then a new intent if
        /// there is one, then OnResume.</summary>
        public void Restart(Intent newIntent = null)
        {
            if (IsStopped)
            {
                IsStopped = false;
                OnRestart();
                OnStart();
            }
            if (newIntent != null)
            {
                OnNewIntent(newIntent);
            }
            Resume();
        }

        public Bundle SaveState()
        {
            var outState = new Bundle();
            OnSaveInstanceState(outState);
            return outState;
        }

        public virtual void PressBack() => OnBackPressed();

        internal void DeliverPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
            => OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }

    public class Service : ContextWrapper
    {
        public Service() => AttachBaseContext(Application.Instance);
    }

    /// <summary>The app's process and the phone around it.</summary>
    public class Application : ContextWrapper
    {
        private static Application instance;
        private (Type Type, Intent Intent, Bundle State)? endedTask;

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
        }

        public static Application Instance => instance ??= new Application();
        public static Context Context => Instance;

        /// <summary>The setting naming the app's data folder on this machine (shared with the Essentials stand-in).</summary>
        public const string DataFolderSetting = "RENNEDEX_DATA_DIR";

        /// <summary>Starts a fresh phone with the app installed (tests): nothing posted, scheduled or granted; the app's
        /// files in the data folder given, when one is. The app's process starts anew (Essentials' version tracking).</summary>
        public static Application Reset(string dataFolder = null)
        {
            if (dataFolder != null)
            {
                Environment.SetEnvironmentVariable(DataFolderSetting, dataFolder);
            }
            instance?.EndProcess();
            Xamarin.Essentials.VersionTracking.Restart();
            instance = new Application();
            return instance;
        }

        public Application()
        {
            Services[NotificationService] = NotificationManager;
            Services[AlarmService] = AlarmManager;
            Services[JobSchedulerService] = JobScheduler;
            Services[PowerService] = PowerManager;
            Services[AccessibilityService] = AccessibilityManager;

            // The app's files (Environment.SpecialFolder.ApplicationData) live in its data folder.
            var dataFolder = Environment.GetEnvironmentVariable(DataFolderSetting);
            if (!string.IsNullOrEmpty(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataFolder);
            }
        }

        public Configuration Configuration { get; } = new Configuration();
        internal Resources AppResources => new Resources(Configuration);
        internal AssetManager AppAssets { get; } = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
        public override Resources Resources => AppResources;
        public override AssetManager Assets => AppAssets;

        public Dictionary<string, Java.Lang.Object> Services { get; } = new Dictionary<string, Java.Lang.Object>();
        public NotificationManager NotificationManager { get; } = new NotificationManager();
        public AlarmManager AlarmManager { get; } = new AlarmManager();
        public Job.JobScheduler JobScheduler { get; } = new Job.JobScheduler();
        public PowerManager PowerManager { get; } = new PowerManager();
        public AccessibilityManager AccessibilityManager { get; } = new AccessibilityManager();

        internal List<IActivityLifecycleCallbacks> LifecycleCallbacks { get; } = new List<IActivityLifecycleCallbacks>();
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => LifecycleCallbacks.Add(callback);

        public Activity CurrentActivity { get; internal set; }
        /// <summary>Every intent the app asked the OS to start an activity with, in order.</summary>
        public List<Intent> StartedActivities { get; } = new List<Intent>();
        public List<Activity> FinishedActivities { get; } = new List<Activity>();

        /// <summary>Runtime permissions the user granted; how the user answers a permission request; the requests made.</summary>
        public HashSet<string> GrantedPermissions { get; } = new HashSet<string>();
        public Func<string, bool> UserGrants { get; set; } = permission => true;
        public List<string[]> PermissionRequests { get; } = new List<string[]>();

        /// <summary>The OS starts the activity later, on the main loop.</summary>
        public override void StartActivity(Intent intent)
        {
            StartedActivities.Add(intent);
            Looper.MainLooper.Post(() => Open(intent));
        }

        /// <summary>Starts the app's activity that the intent names or whose intent filter takes it (an intent for
        /// another app, such as a web page, is only recorded). A single-top activity already in front gets the
        /// intent as a new one; an activity that keeps no history is finished when another comes in front.</summary>
        private void Open(Intent intent)
        {
            var type = intent.Component ?? ComponentTypes().FirstOrDefault(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Takes(intent)));
            if (type == null)
            {
                return;
            }
            var current = CurrentActivity;
            if (current != null && current.GetType() == type
                && (type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop)))
            {
                current.DeliverNewIntent(intent);
                return;
            }
            if (current != null)
            {
                if (current.IsResumed)
                {
                    current.Pause();
                }
                if (current.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    current.Finish();
                }
            }
            Activity.Launch(type, intent);
        }

        internal void OnActivityFinished(Activity activity)
        {
            FinishedActivities.Add(activity);
            if (CurrentActivity == activity)
            {
                CurrentActivity = null;
            }
        }

        /// <summary>Delivers a broadcast: to the receiver the intent names, else to every receiver whose intent filter
        /// takes the action (the manifest is the receivers' attributes).</summary>
        public int SendBroadcast(Intent intent)
        {
            var receivers = intent.Component != null
                ? new[] { intent.Component }
                : ReceiverTypes().Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToArray();
            foreach (var type in receivers)
            {
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(this, intent);
            }
            return receivers.Length;
        }

        /// <summary>Restarts the phone: the app's process ends, alarms, notifications and jobs are gone, then
        /// BOOT_COMPLETED goes out.</summary>
        public void Reboot()
        {
            EndProcess();
            AlarmManager.Clear();
            NotificationManager.Posted.Clear();
            JobScheduler.Pending.Clear();
            SendBroadcast(new Intent(Intent.ActionBootCompleted));
        }

        /// <summary>The app's process ends: the work on its main loop, the callbacks it registered, its activity, its
        /// Forms app and open alerts go, and its next start is a new process (Essentials' version tracking).</summary>
        internal void EndProcess()
        {
            Looper.MainLooper.Clear();
            LifecycleCallbacks.Clear();
            CurrentActivity = null;
            endedTask = null;
            Xamarin.Forms.Application.Current = null;
            Xamarin.Forms.Platform.Android.Platform.Alerts.Clear();
            Xamarin.Forms.Platform.Android.Platform.ActionSheets.Clear();
            Xamarin.Forms.Platform.Android.Platform.Prompts.Clear();
            Xamarin.Essentials.VersionTracking.Restart();
        }

        /// <summary>The user goes to the home screen: the activity in front pauses and stops.</summary>
        public void GoHome()
        {
            if (CurrentActivity is { IsResumed: true } activity)
            {
                activity.Pause();
                activity.Stop();
            }
        }

        /// <summary>Android ends the app's process in the background, keeping the activity's saved state.</summary>
        public void EndProcessInBackground()
        {
            GoHome();
            var activity = CurrentActivity;
            EndProcess();
            endedTask = activity == null ? null : (activity.GetType(), activity.Intent, activity.SavedState);
        }

        /// <summary>The user taps the app's icon: a stopped activity comes back; one whose process Android ended is
        /// made again in a new process with its saved state; else the app starts.</summary>
        public void TapAppIcon()
        {
            if (CurrentActivity != null)
            {
                if (!CurrentActivity.IsResumed)
                {
                    CurrentActivity.Restart();
                }
                return;
            }
            var launcher = PackageManager.GetLaunchIntentForPackage(Package);
            Activity.Launch(endedTask?.Type ?? launcher.Component, endedTask?.Intent ?? launcher, endedTask?.State);
            endedTask = null;
        }

        private IEnumerable<Type> ReceiverTypes()
            => ComponentTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled != false);

        /// <summary>The app's components, as its manifest would list them (from their attributes).</summary>
        internal IEnumerable<Type> ComponentTypes()
            => AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(Application).Assembly.GetName().Name))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => !t.IsAbstract && typeof(Java.Lang.Object).IsAssignableFrom(t));

        /// <summary>The app's package name, from the manifest beside the program.</summary>
        public string Package { get; set; } = ReadPackageName();

        private static string ReadPackageName()
        {
            var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            return File.Exists(manifest) ? System.Xml.Linq.XDocument.Load(manifest).Root?.Attribute("package")?.Value : null;
        }
    }

    /// <summary>The accessibility service, asked through Java reflection for its high-contrast text setting.</summary>
    public sealed class AccessibilityManager : Java.Lang.Object
    {
        public bool HighTextContrast { get; set; }
        public bool isHighTextContrastEnabled() => HighTextContrast;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }

        internal bool Takes(Intent intent)
        {
            var data = intent.Data;
            return Actions.Contains(intent.Action)
                && (DataScheme == null || data?.Scheme == DataScheme)
                && (DataHost == null || (data != null && (DataHost.StartsWith("*.") ? data.Host.EndsWith(DataHost.Substring(1)) : data.Host == DataHost)))
                && (DataPathPrefix == null || data?.Path.StartsWith(DataPathPrefix) == true);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Label { get; set; }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>The user may lower it in the phone's settings.</summary>
        public NotificationImportance Importance { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public override string ToString() => $"{Title}: {Text}";
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public static NotificationManager FromContext(Context context) => context.GetSystemService(Context.NotificationService) as NotificationManager;

        /// <summary>The app's notification switch in the phone's settings.</summary>
        public bool Enabled { get; set; } = true;
        /// <summary>The notifications shown in the shade, and those the OS would not show (no channel, not allowed).</summary>
        public List<Notification> Posted { get; } = new List<Notification>();
        public List<Notification> Dropped { get; } = new List<Notification>();

        public IList<NotificationChannel> NotificationChannels => channels.Values.ToList();

        public bool AreNotificationsEnabled()
            => Enabled && ((int)Build.VERSION.SdkInt < 33 || Application.Instance.GrantedPermissions.Contains(Manifest.Permission.PostNotifications));

        /// <summary>Creating a channel that exists changes its name and description, not its importance.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            if (channels.TryGetValue(channel.Id, out var existing))
            {
                existing.Name = channel.Name;
                existing.Description = channel.Description;
            }
            else
            {
                channels[channel.Id] = channel;
            }
        }

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            Cancel(id);
            var shown = AreNotificationsEnabled()
                && ((int)Build.VERSION.SdkInt < 26
                    || (notification.ChannelId != null && channels.TryGetValue(notification.ChannelId, out var channel) && channel.Importance != NotificationImportance.None));
            (shown ? Posted : Dropped).Add(notification);
        }

        public void Cancel(int id) => Posted.RemoveAll(n => n.Id == id);

        /// <summary>The user taps a posted notification.</summary>
        public void Tap(int id)
        {
            var notification = Posted.First(n => n.Id == id);
            if (notification.AutoCancel)
            {
                Posted.Remove(notification);
            }
            notification.ContentIntent?.Send();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly bool broadcast;

        private PendingIntent(int requestCode, Intent intent, bool broadcast)
        {
            RequestCode = requestCode;
            Intent = intent;
            this.broadcast = broadcast;
        }

        public int RequestCode { get; }
        public Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(requestCode, intent, true);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(requestCode, intent, false);

        /// <summary>Two pending intents are the same when kind, request code, action and target class match (extras don't count).</summary>
        public bool IsSameAs(PendingIntent other)
            => other != null && broadcast == other.broadcast && RequestCode == other.RequestCode
               && Intent.Action == other.Intent.Action && Intent.Component == other.Intent.Component;

        public void Send()
        {
            if (broadcast)
            {
                Application.Instance.SendBroadcast(Intent);
            }
            else
            {
                Application.Instance.StartActivity(Intent);
            }
        }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public class AlarmManager : Java.Lang.Object
    {
        private readonly List<Alarm> pending = new List<Alarm>();

        public sealed class Alarm
        {
            internal Alarm(long triggerAtMillis, PendingIntent operation) { TriggerAtMillis = triggerAtMillis; Operation = operation; }
            public long TriggerAtMillis { get; }
            public DateTimeOffset When => DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis);
            public PendingIntent Operation { get; }
        }

        /// <summary>The alarms set and not yet delivered or cancelled, in order of time.</summary>
        public IReadOnlyList<Alarm> Pending => pending.OrderBy(a => a.TriggerAtMillis).ToList();

        /// <summary>Sets a wall-clock alarm; an alarm with the same pending intent is replaced.</summary>
        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            pending.Add(new Alarm(triggerAtMillis, operation));
        }

        public void Cancel(PendingIntent operation) => pending.RemoveAll(a => a.Operation.IsSameAs(operation));

        internal void Clear() => pending.Clear();

        /// <summary>Delivers every alarm due by the phone's clock (or by the time given); returns how many.</summary>
        public int DeliverDue(DateTimeOffset? now = null)
        {
            var due = pending.Where(a => a.When <= (now ?? SystemClock.Now)).OrderBy(a => a.TriggerAtMillis).ToList();
            foreach (var alarm in due)
            {
                pending.Remove(alarm);
                alarm.Operation.Send();
            }
            return due.Count;
        }
    }
}

namespace Android.App.Job
{
    public sealed class JobParameters : Java.Lang.Object
    {
        internal JobParameters(int jobId) { JobId = jobId; }
        public int JobId { get; }
        internal System.Threading.Tasks.TaskCompletionSource<bool> Finished { get; } = new System.Threading.Tasks.TaskCompletionSource<bool>();
    }

    public sealed class JobInfo : Java.Lang.Object
    {
        private JobInfo(int id, ComponentName service, long overrideDeadline) { Id = id; Service = service; OverrideDeadline = overrideDeadline; }
        public int Id { get; }
        public ComponentName Service { get; }
        public long OverrideDeadline { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly int jobId;
            private readonly ComponentName service;
            private long overrideDeadline;

            public Builder(int jobId, ComponentName jobService) { this.jobId = jobId; service = jobService; }
            public Builder SetOverrideDeadline(long maxExecutionDelayMillis) { overrideDeadline = maxExecutionDelayMillis; return this; }
            public JobInfo Build() => new JobInfo(jobId, service, overrideDeadline);
        }
    }

    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultFailure = 0;
        public const int ResultSuccess = 1;

        /// <summary>Jobs scheduled and not yet run.</summary>
        public List<JobInfo> Pending { get; } = new List<JobInfo>();

        public int Schedule(JobInfo job)
        {
            Pending.RemoveAll(j => j.Id == job.Id);
            Pending.Add(job);
            return ResultSuccess;
        }

        /// <summary>Runs the scheduled jobs: starts each job service and waits until it says it has finished.</summary>
        public async System.Threading.Tasks.Task RunJobsAsync()
        {
            foreach (var job in Pending.ToList())
            {
                Pending.Remove(job);
                var service = (JobService)Activator.CreateInstance(job.Service.Type);
                var parameters = new JobParameters(job.Id);
                if (service.OnStartJob(parameters) && await parameters.Finished.Task)
                {
                    Schedule(job);
                }
            }
        }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        public void JobFinished(JobParameters @params, bool wantsReschedule) => @params.Finished.TrySetResult(wantsReschedule);
    }
}
