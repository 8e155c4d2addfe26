using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using RenneDex.Controls;
using RenneDex.DataAccess;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.AndroidHost;
using RenneDex.CloudApi;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using RenneDex.Tests.Droid;
using RenneDex.Views;
using RenneDex.ViewModels.FeatureBlurbs;
using RenneDex.Views.BodyPain;
using RenneDex.Views.FeatureBlurbs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace RenneDex.Tests.Pages
{
    // Once the OS has started the app and the user has signed in, every page and view is made the way the app makes it,
    // through the container: its XAML loads against the app's resources, its view model is built with the app's
    // services, the page appears (loading its data from the API stand-in) and the item templates of its lists inflate.
    [Collection(PhoneCollection.Name)]
    public class EveryPageOpensTest
    {
        [Fact]
        public void EveryPageLoadsWithItsViewModel()
        {
            Phone.Fresh();
            var phone = PhoneSession.Start(port: 0);
            void SettleUntil(Func<bool> shown)
            {
                for (var i = 0; i < 100 && !shown(); i++)
                {
                    phone.Settle();
                }
            }

            PhoneSession.Server.Store.Users.Add(new UserRecord { Id = Guid.NewGuid(), Email = "pages@example.com", Password = "Secret#123", FirstName = "Pat", LastName = "Page", TandCAccepted = true, ContactConfirmed = true });
            SettleUntil(() => ScreenReader.FrontPage() is WelcomeToBranelinView);
            phone.Type("Branelin username", "pages@example.com");
            phone.Tap("Login");
            SettleUntil(() => ScreenReader.Print(ScreenReader.Read()).Contains("Password"));
            phone.Type("Password", "Secret#123");
            SettleUntil(() => !(ScreenReader.FrontPage() is WelcomeToBranelinView || ScreenReader.FrontPage() is ActivityPopupView));

            // Signed in, then what the callers hand over before they show the data-bound screens: the popup service's showBackSplash,
            // the launchpad's choice of the bladder program and its launch info, the course entry's lessons and quiz,
            // and the feedback flow's answers.
            var dataCache = AutoFacResolver.Resolve<IDataCache>();
            Assert.False(string.IsNullOrEmpty(dataCache.Token));
            var api = AutoFacResolver.Resolve<BranelinCloudAPI>();
            var made = new Dictionary<Type, Func<object>>
            {
                [typeof(ActivityPopupView)] = () => new ActivityPopupView(false),
                [typeof(ThankYouView)] = () =>
                {
                    var view = AutoFacResolver.Resolve<ThankYouView>();
                    view.SetList(new Dictionary<string, bool> { ["Lower leg"] = true });
                    return view;
                },
                [typeof(FeatureHighlightsView)] = () =>
                {
                    var view = AutoFacResolver.Resolve<FeatureHighlightsView>();
                    ((FeatureHighlightsViewModel)view.BindingContext).Init(Looper.MainLooper.RunUntil(api.GetFeatureHighlights(dataCache.Token, DateTime.Today.AddYears(-1))), true);
                    return view;
                },
            };
            dataCache.CurrentProgram = BranelinProgram.Bladder;
            dataCache.BladderLaunchInfo = Looper.MainLooper.RunUntil(api.GetBladderLaunchInfoAsync(dataCache.Token));
            dataCache.CurrentEducationCourse = new EducationCourseContainer
            {
                Lessons = Array.Empty<UserLesson>(),
                QuizQuestions = Array.Empty<CourseQuizQuestion>(),
                UserEducationCourse = new UserEducationCourse(),
            };
            SessionFeedbackData.SessionFeedback = new SessionFeedback();

            var resolve = typeof(AutoFacResolver).GetMethod(nameof(AutoFacResolver.Resolve));
            var screens = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.IsGenericType && (t.IsSubclassOf(typeof(Page)) || ((t.GetCustomAttribute<XamlFilePathAttribute>() != null || t.IsSubclassOf(typeof(ContentView)))
                    && t.IsSubclassOf(typeof(View)))))
                .OrderBy(t => t.FullName);
            var failures = new List<string>();
            foreach (var screen in screens)
            {
                try
                {
                    var tracked = Crashes.Errors.Count;
                    var view = (Element)(made.TryGetValue(screen, out var make) ? make() : resolve.MakeGenericMethod(screen).Invoke(null, null));
                    Looper.MainLooper.Advance(TimeSpan.FromMilliseconds(50));
                    if (view is Page page)
                    {
                        page.SendAppearing();
                        Looper.MainLooper.Advance(TimeSpan.FromMilliseconds(200));
                        page.SendDisappearing();
                    }
                    Inflate(view, screen.FullName, failures, new HashSet<ElementTemplate>());
                    failures.AddRange(Crashes.Errors.Skip(tracked).Select(e => $"{screen.FullName} (tracked): {e.Error.GetType().Name}: {e.Error.Message}"));
                }
                catch (Exception e)
                {
                    var inner = e;
                    while (inner.InnerException != null && (inner is TargetInvocationException || inner is Autofac.Core.DependencyResolutionException))
                    {
                        inner = inner.InnerException;
                    }
                    failures.Add($"{screen.FullName}: {inner.GetType().Name}: {inner.Message}");
                }
            }

            // The app's data templates, which the pages' lists and template views inflate for each item.
            var resources = Xamarin.Forms.Application.Current.Resources;
            foreach (var dictionary in new[] { resources }.Concat(resources.MergedDictionaries))
            {
                foreach (var template in dictionary.Where(r => r.Value is DataTemplate && !(r.Value is DataTemplateSelector)))
                {
                    try
                    {
                        ((DataTemplate)template.Value).CreateContent();
                    }
                    catch (Exception e)
                    {
                        failures.Add($"template {template.Key}: {e.GetType().Name}: {e.Message}");
                    }
                }
            }

            // The popups the pages left open go with this phone (the next test's app starts with none).
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Looper.MainLooper.RunUntil(PopupNavigation.Instance.PopAllAsync(false));
            }

            Assert.True(failures.Count == 0, $"{failures.Count} screens fail to open:\n" + string.Join("\n", failures));
        }

        // Inflates the templates a screen holds: its lists' and layouts' item templates, as they do for each item they
        // show, and the control templates its controls and resources hold.
        private static void Inflate(Element element, string screen, List<string> failures, HashSet<ElementTemplate> seen)
        {
            var templates = element.GetType().GetProperties().Where(p => typeof(ElementTemplate).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                .Select(p => (ElementTemplate)p.GetValue(element)).Append(BindableLayout.GetItemTemplate(element))
                .Concat((element as VisualElement)?.Resources?.Values.OfType<ElementTemplate>() ?? Enumerable.Empty<ElementTemplate>());
            foreach (var template in templates.Where(t => t != null && !(t is DataTemplateSelector) && seen.Add(t)))
            {
                try
                {
                    if (template.CreateContent() is Element content)
                    {
                        Inflate(content, screen, failures, seen);
                    }
                }
                catch (Exception e)
                {
                    failures.Add($"{screen} (item template): {e.GetType().Name}: {e.Message}");
                }
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Inflate(child, screen, failures, seen);
            }
        }
    }
}
