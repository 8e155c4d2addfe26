using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using RenneDex.Controls;
using RenneDex.DataAccess;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Droid;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using RenneDex.Tests.Droid;
using RenneDex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace RenneDex.Tests.Pages
{
    // Once the OS has started the app, every page (and every view with XAML) is made the way the app makes it, through
    // the container: its XAML loads against the app's resources and its view model is built with the app's services.
    [Collection(PhoneCollection.Name)]
    public class EveryPageOpensTest
    {
        [Fact]
        public void EveryPageLoadsWithItsViewModel()
        {
            _ = Phone.Api;
            Phone.Fresh();
            Activity.Launch<MainActivity>(new Intent(Intent.ActionMain));
            for (var i = 0; i < 40 && !(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is WelcomeToBranelinView); i++)
            {
                Looper.MainLooper.Advance(TimeSpan.FromMilliseconds(100));
                Thread.Sleep(25);
            }

            // What the callers hand over before they show the data-bound screens: the popup service's showBackSplash,
            // the course entry's lessons and the feedback flow's answers.
            var made = new Dictionary<Type, Func<object>> { [typeof(ActivityPopupView)] = () => new ActivityPopupView(false) };
            AutoFacResolver.Resolve<IDataCache>().CurrentEducationCourse = new EducationCourseContainer
            {
                Lessons = Array.Empty<UserLesson>(),
                UserEducationCourse = new UserEducationCourse(),
            };
            SessionFeedbackData.SessionFeedback = new SessionFeedback();

            var resolve = typeof(AutoFacResolver).GetMethod(nameof(AutoFacResolver.Resolve));
            var screens = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.IsGenericType && (t.IsSubclassOf(typeof(Page)) || (t.GetCustomAttribute<XamlFilePathAttribute>() != null
                    && t.IsSubclassOf(typeof(View)))))
                .OrderBy(t => t.FullName);
            var failures = new List<string>();
            foreach (var screen in screens)
            {
                try
                {
                    _ = made.TryGetValue(screen, out var make) ? make() : resolve.MakeGenericMethod(screen).Invoke(null, null);
                    Looper.MainLooper.Advance(TimeSpan.FromMilliseconds(50));
                }
                catch (Exception e)
                {
                    var inner = e;
                    while (inner.InnerException != null && (inner is TargetInvocationException || inner is Autofac.Core.DependencyResolutionException))
                    {
                        inner = inner.InnerException;
                    }
                    failures.Add($"{screen.FullName}: {inner.GetType().Name}: {inner.Message}" + (Environment.GetEnvironmentVariable("PAGES_TRACE") != null ? "\n" + inner.StackTrace : ""));
                }
            }

            Assert.True(failures.Count == 0, $"{failures.Count} screens fail to open:\n" + string.Join("\n", failures));
        }
    }
}
