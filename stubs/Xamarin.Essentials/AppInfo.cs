// Stand-in for Xamarin.Essentials.AppInfo: the installed app's name and version, read from the app's
// assembly (the running Forms Application's, else the program's); the settings screen it asks to open
// is counted for the host to show.
using System.Reflection;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static int _settingsShown;

        public static string Name => App.GetName().Name;

        public static string VersionString
        {
            get
            {
                var version = App.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return string.IsNullOrEmpty(version) ? App.GetName().Version?.ToString(3) : version.Split('+')[0];
            }
        }

        public static string BuildString => App.GetName().Version?.ToString();

        // How many times the app asked for its settings screen.
        public static int SettingsShown => _settingsShown;

        public static void ShowSettingsUI() => Interlocked.Increment(ref _settingsShown);

        static Assembly App => Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;
    }
}
