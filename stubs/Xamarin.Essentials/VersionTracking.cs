// Stand-in for Xamarin.Essentials.VersionTracking: the builds launched so far are kept in the data folder
// (versiontracking.json); the first use in a process compares the current build with them and records it. The
// Android stand-in starts a new process of the app with Restart.
namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string BuildsKey = "builds";
        static readonly KeyValueFile Store = new KeyValueFile("versiontracking.json");
        static readonly object Gate = new object();
        static string _trackedFolder;
        static bool _isFirstLaunchEver;
        static bool _isFirstLaunchForCurrentBuild;

        public static void Track() => Init();

        public static bool IsFirstLaunchEver
        {
            get
            {
                Init();
                return _isFirstLaunchEver;
            }
        }

        public static bool IsFirstLaunchForCurrentBuild
        {
            get
            {
                Init();
                return _isFirstLaunchForCurrentBuild;
            }
        }

        public static string CurrentVersion => AppInfo.VersionString;

        internal static void Restart()
        {
            lock (Gate)
                _trackedFolder = null;
        }

        static void Init()
        {
            lock (Gate)
            {
                var folder = DataFolder.Path;
                if (folder == _trackedFolder)
                    return;
                _trackedFolder = folder;

                var builds = Store.Get(BuildsKey, string.Empty);
                var current = AppInfo.BuildString;
                _isFirstLaunchEver = builds.Length == 0;
                _isFirstLaunchForCurrentBuild = System.Array.IndexOf(builds.Split('|'), current) < 0;
                if (_isFirstLaunchForCurrentBuild)
                    Store.Set(BuildsKey, _isFirstLaunchEver ? current : builds + "|" + current);
            }
        }
    }
}
