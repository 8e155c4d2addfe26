// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android (no Android here):
// contexts, intents with their data and extras, broadcast receivers, the app's resources and its assets, which are
// read from the Assets folder beside the program (the head's Assets, copied to the output).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string JobSchedulerService = "jobscheduler";
        public const string PowerService = "power";
        public const string AccessibilityService = "accessibility";

        public virtual Resources Resources => Application.Instance.AppResources;
        public virtual AssetManager Assets => Application.Instance.AppAssets;
        public virtual Context ApplicationContext => Application.Instance;
        public virtual string PackageName => Application.Instance.Package;
        public PackageManager PackageManager => new PackageManager();

        public virtual Java.Lang.Object GetSystemService(string name)
            => Application.Instance.Services.TryGetValue(name, out var service) ? service : null;

        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration)
            => new ConfigurationContext(this, new Resources(new Configuration(overrideConfiguration)));

        public virtual void StartActivity(Intent intent) => Application.Instance.StartActivity(intent);

        public virtual void SendBroadcast(Intent intent) => Application.Instance.SendBroadcast(intent);

        /// <summary>
        /// Any id gives a drawable in this stub, unlike Android, where an id that names no resource
        /// throws Resources.NotFoundException.
        /// </summary>
        public Drawable GetDrawable(int id) => new Drawable(id);
    }

    public class ContextWrapper : Context
    {
        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context @base) => BaseContext = @base;

        public override Resources Resources => BaseContext?.Resources ?? base.Resources;
    }

    internal sealed class ConfigurationContext : ContextWrapper
    {
        private readonly Resources resources;
        public ConfigurationContext(Context @base, Resources resources) { AttachBaseContext(@base); this.resources = resources; }
        public override Resources Resources => resources;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Java.Lang.Class cls) { Type = cls.Type; Value = cls.Type; }
        public Type Type { get; }
        public string ClassName => Type.FullName;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        private readonly Bundle extras = new Bundle();

        public Intent() { }
        public Intent(string action, Net.Uri data = null) { Action = action; Data = data; }
        /// <summary>
        /// The context is ignored here and Component holds only the type, whereas Android builds a
        /// ComponentName from the context's package and the class.
        /// </summary>
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        /// <summary>The class the intent is addressed to, if any.</summary>
        public Type Component { get; set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras => extras.IsEmpty ? null : extras;

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { extras.PutInt(name, value); return this; }
        public Intent PutExtra(string name, bool value) { extras.PutBoolean(name, value); return this; }
        public string GetStringExtra(string name) => extras.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras.ContainsKey(name) ? extras.GetInt(name) : defaultValue;

        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={Component?.FullName} }}";
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum Permission { Denied = -1, Granted = 0 }

    public sealed class PackageManager : Java.Lang.Object
    {
        /// <summary>The intent the phone's launcher starts the app with: its main launcher activity.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            // Any other package gives null in this stub, unlike Android, which looks up every
            // installed package; the intent found here also lacks the launcher category and the
            // new-task flag that Android's result carries.
            if (packageName != Application.Instance.Package)
            {
                return null;
            }
            var launcher = Application.Instance.ComponentTypes()
                .Where(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .FirstOrDefault();
            return launcher == null ? null : new Intent(Intent.ActionMain) { Component = launcher };
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Configuration() { }
        public Configuration(Configuration other) { FontScale = other?.FontScale ?? 1.0f; }

        /// <summary>The user's font size setting (1 is normal).</summary>
        public float FontScale { get; set; } = 1.0f;
    }

    public class Resources : Java.Lang.Object
    {
        // The platform's own resources that the head looks up by name ("package:type/name" → id → value).
        private static readonly Dictionary<string, int> Identifiers = new Dictionary<string, int> { { "android:dimen/status_bar_height", 0x01050000 } };
        /// <summary>
        /// The status bar height is one fixed number of pixels here, whereas on Android the value
        /// depends on the device's screen and density.
        /// </summary>
        private static readonly Dictionary<int, int> PixelSizes = new Dictionary<int, int> { { 0x01050000, 63 } };

        public Resources(Configuration configuration) { Configuration = configuration; }

        public Configuration Configuration { get; }

        public int GetIdentifier(string name, string defType, string defPackage)
            => Identifiers.TryGetValue($"{defPackage}:{defType}/{name}", out var id) ? id : 0;

        public int GetDimensionPixelSize(int id)
            => PixelSizes.TryGetValue(id, out var size) ? size : throw new NotFoundException(id);

        public class NotFoundException : Exception { public NotFoundException(int id) : base($"Resource ID #0x{id:x}") { } }
    }

    public sealed class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(Graphics.Color color) { DefaultColor = color; }
        public Graphics.Color DefaultColor { get; }
        public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList(color);
    }

    /// <summary>The app's assets: the files of one folder (the head's Assets, copied beside the program).</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        public AssetManager(string root) { Root = root; }
        public string Root { get; set; }

        public Stream Open(string fileName) => File.OpenRead(PathOf(fileName));

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = PathOf(fileName);
            // Each asset is a whole file here, so the offset is always 0 and no asset fails for
            // being compressed; on Android the descriptor points into the app's package, and
            // compressed assets cannot be opened this way.
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), 0, new FileInfo(path).Length);
        }

        private string PathOf(string fileName)
        {
            var path = Path.Combine(Root, fileName.Replace('\\', '/'));
            return File.Exists(path) ? path : throw new Java.IO.FileNotFoundException(fileName);
        }
    }

    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        public AssetFileDescriptor(Java.IO.FileDescriptor fileDescriptor, long startOffset, long length)
        {
            FileDescriptor = fileDescriptor;
            StartOffset = startOffset;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset { get; }
        public long Length { get; }
    }
}
