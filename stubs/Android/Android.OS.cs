// Stand-in for Android.OS of Mono.Android (no Android here): saved-state bundles, the OS version (settable, so a
// host or test can play another phone), power manager, the phone's clock, and the main thread's Looper, the one loop
// on which main-thread work and timers run; the host pumps it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal bool IsEmpty => values.Count == 0;
        public ICollection<string> KeySet() => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public bool GetBoolean(string key) => values.TryGetValue(key, out var v) && v is bool b && b;
    }

    public enum BuildVersionCodes
    {
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone's Android version (API level).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Content.Context context) => context.GetSystemService(Content.Context.PowerService) as PowerManager;
        public bool IsPowerSaveMode { get; set; }
    }

    /// <summary>The phone's clock: real time, plus whatever time the host lets pass.</summary>
    public static class SystemClock
    {
        private static readonly Stopwatch Uptime = Stopwatch.StartNew();
        private static TimeSpan passed;

        public static DateTimeOffset Now => DateTimeOffset.Now + passed;
        public static long UptimeMillis() => (long)(Uptime.Elapsed + passed).TotalMilliseconds;
        public static void Advance(TimeSpan time) => passed += time;
    }

    /// <summary>The main thread's message loop. Work posted to it runs when the host pumps it, on the host's thread.</summary>
    public sealed class Looper
    {
        private readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        private long seq;

        private Looper() { Thread = Thread.CurrentThread; }

        public static Looper MainLooper { get; private set; } = new Looper();

        /// <summary>Makes the calling thread the main thread (the OS starting the app's process on it).</summary>
        public static void PrepareMainLooper()
        {
            if (MainLooper.Thread != Thread.CurrentThread)
            {
                var old = MainLooper;
                MainLooper = new Looper();
                lock (old.queue)
                {
                    MainLooper.queue.AddRange(old.queue);
                }
            }
            SynchronizationContext.SetSynchronizationContext(MainLooper.SyncContext);
        }

        public Thread Thread { get; private set; }
        public bool IsCurrentThread => Thread == Thread.CurrentThread;
        public SynchronizationContext SyncContext => new LooperSynchronizationContext(this);

        public void Post(Action action, long delayMillis = 0)
        {
            lock (queue)
            {
                queue.Add((SystemClock.UptimeMillis() + delayMillis, seq++, action));
            }
        }

        /// <summary>The process that ran the loop ends: its messages go unrun.</summary>
        internal void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }

        /// <summary>Runs every message that is due, including those posted meanwhile; returns how many ran.</summary>
        public int Pump()
        {
            var ran = 0;
            while (true)
            {
                Action next;
                lock (queue)
                {
                    var now = SystemClock.UptimeMillis();
                    var due = queue.Where(m => m.due <= now).OrderBy(m => m.due).ThenBy(m => m.seq).Take(1).ToList();
                    if (due.Count == 0)
                    {
                        return ran;
                    }
                    queue.Remove(due[0]);
                    next = due[0].action;
                }
                next();
                ran++;
            }
        }

        /// <summary>Pumps until the task is done (work of other threads may post back to this loop meanwhile).</summary>
        public void RunUntil(Task task, TimeSpan? timeout = null)
        {
            var limit = Stopwatch.StartNew();
            while (!task.IsCompleted)
            {
                if (Pump() == 0)
                {
                    task.Wait(5);
                }
                if (limit.Elapsed > (timeout ?? TimeSpan.FromSeconds(30)))
                {
                    throw new TimeoutException("The main loop did not finish the task in time.");
                }
            }
            Pump();
            task.GetAwaiter().GetResult();
        }

        public T RunUntil<T>(Task<T> task, TimeSpan? timeout = null)
        {
            RunUntil((Task)task, timeout);
            return task.Result;
        }

        /// <summary>Lets time pass on the phone's clock, running on the loop what falls due, in time order.</summary>
        public int Advance(TimeSpan time)
        {
            var end = SystemClock.UptimeMillis() + (long)time.TotalMilliseconds;
            var ran = Pump();
            while (true)
            {
                long next;
                lock (queue)
                {
                    next = queue.Count == 0 ? long.MaxValue : queue.Min(m => m.due);
                }
                var now = SystemClock.UptimeMillis();
                if (next > end)
                {
                    SystemClock.Advance(TimeSpan.FromMilliseconds(Math.Max(0, end - now)));
                    return ran + Pump();
                }
                SystemClock.Advance(TimeSpan.FromMilliseconds(Math.Max(0, next - now)));
                ran += Pump();
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;
            public LooperSynchronizationContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                }
                else
                {
                    var done = new TaskCompletionSource<bool>();
                    looper.Post(() => { d(state); done.SetResult(true); });
                    done.Task.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
