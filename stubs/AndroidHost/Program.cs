using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using RenneDex.CloudApi;
using RenneDex.Droid;
using Xamarin.Forms;

namespace RenneDex.AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = Task.Run(() => CloudApiServer.StartAsync(CloudApiServer.PortFromSetting())).GetAwaiter().GetResult();
            FlurlLoopback.Redirect(server.Port);
            var activity = Activity.Launch<MainActivity>(new Intent(Intent.ActionMain));
            for (int i = 0; i < 60; i++) { Looper.MainLooper.Advance(TimeSpan.FromMilliseconds(100)); System.Threading.Thread.Sleep(30); }
            var app = Xamarin.Forms.Application.Current;
            foreach (var p in app.MainPage.Navigation.NavigationStack) Console.WriteLine("stack: " + p);
            foreach (var p in app.MainPage.Navigation.ModalStack) Console.WriteLine("modal: " + p);
            foreach (var p in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack) Console.WriteLine("popup: " + p + "\n" + Describe(p));
            foreach (var a in Xamarin.Forms.Platform.Android.Platform.Alerts) Console.WriteLine("alert: " + a.Title + " " + a.Message);
            var top = app.MainPage.Navigation.NavigationStack.LastOrDefault();
            if (top != null) Console.WriteLine(Describe(top));
            Environment.Exit(0);
        }

        static string Describe(Element e, int depth = 0)
        {
            var s = new string(' ', depth * 2) + e.GetType().Name + (e is Label l ? " '" + l.Text + "'" : e is Button b ? " [" + b.Text + "]" : e is Page p ? " title=" + p.Title : "") + "\n";
            foreach (var c in ((IElementController)e).LogicalChildren) s += Describe(c, depth + 1);
            return s;
        }
    }
}
