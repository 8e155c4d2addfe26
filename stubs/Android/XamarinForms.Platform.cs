// Stand-in for Xamarin.Forms.Platform.Android (the Android platform part of Xamarin.Forms, which needs the Android
// workload) and for Xamarin.Essentials.Platform. Forms.Init installs a headless platform through Forms' own
// internal hooks (Device.PlatformServices, Device.Info, Ticker, the renderer registrar, ISystemResourcesProvider):
// main-thread work and timers run on the main Looper that the host pumps, views get sizes so layout works, opened
// URIs, alerts and action sheets are kept for the host to see and answer. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static string[] flags = Array.Empty<string>();
        private static bool registered;

        public static bool IsInitialized { get; private set; }
        public static global::Android.Content.Context Context { get; private set; }

        public static void SetFlags(params string[] flags) => Forms.flags = flags;

        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            Context = activity;
            Looper.PrepareMainLooper();
            // The idiom is always Phone here. Forms on Android picks Tablet or another idiom from
            // the device and its screen size.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(flags);
            Device.Info = new HeadlessDeviceInfo();
            Device.PlatformServices = new HeadlessPlatformServices();
            if (!registered)
            {
                registered = true;
                LoadAppAssemblies(activity.GetType().Assembly, new HashSet<string>());
                DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, args) => Platform.Android.Platform.Alerts.Add(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (page, args) => Platform.Android.Platform.ActionSheets.Add(args));
                MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Forms), Page.PromptSignalName, (page, args) => Platform.Android.Platform.Prompts.Add(args));
            }
            IsInitialized = true;
        }

        // As on the phone, all the app's assemblies are loaded when it starts, so Forms finds their registrations.
        private static void LoadAppAssemblies(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies().Where(n => !n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && seen.Add(n.Name)))
            {
                try
                {
                    LoadAppAssemblies(Assembly.Load(name), seen);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        private Xamarin.Forms.Application application;
        // Android's lifecycle steps as Forms follows them: OnStart after OnCreate starts the app, after OnRestart
        // resumes it; OnStop after OnPause puts it to sleep.
        private string previousStep, step;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            Platform.Show(application);
        }

        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); Step(nameof(OnCreate)); }
        protected override void OnStart() { base.OnStart(); Step(nameof(OnStart)); }
        protected override void OnRestart() { base.OnRestart(); Step(nameof(OnRestart)); }
        protected override void OnResume() { base.OnResume(); Step(nameof(OnResume)); }
        protected override void OnPause() { base.OnPause(); Step(nameof(OnPause)); }
        protected override void OnStop() { base.OnStop(); Step(nameof(OnStop)); }

        private void Step(string next)
        {
            (previousStep, step) = (step, next);
            switch ((previousStep, step))
            {
                case (nameof(OnCreate), nameof(OnStart)): application?.SendStart(); break;
                case (nameof(OnRestart), nameof(OnStart)): application?.SendResume(); break;
                case (nameof(OnPause), nameof(OnStop)): application?.SendSleep(); break;
            }
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }
    }

    /// <summary>What the headless platform shows and keeps: the app's pages laid out on a phone-sized screen; the
    /// alerts, action sheets and prompts open (the host answers them with SetResult); the URIs the app opened.</summary>
    public static class Platform
    {
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public static List<ActionSheetArguments> ActionSheets { get; } = new List<ActionSheetArguments>();
        public static List<PromptArguments> Prompts { get; } = new List<PromptArguments>();
        public static List<Uri> OpenedUris { get; } = new List<Uri>();
        public static bool QuitRequested { get; internal set; }

        private static readonly HeadlessPlatform NativeViews = new HeadlessPlatform();

        /// <summary>Puts the app on the screen: its main page, or the modal page on top, fills the screen, and inside
        /// it the current page of each navigation, tab and flyout page; each page appears and disappears as it is
        /// shown and left. Every view added is given its native side, so it measures and lays out.</summary>
        internal static void Show(Xamarin.Forms.Application application)
        {
            Page shown = null;
            void ShowMainPage()
            {
                shown?.SendDisappearing();
                shown = application.MainPage;
                Attach(shown, FullScreen);
                shown?.SendAppearing();
            }
            application.DescendantAdded += (s, e) => Enable(e.Element);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                {
                    ShowMainPage();
                }
            };
            application.ModalPushed += (s, e) => { Attach(e.Modal, FullScreen); e.Modal.SendAppearing(); };
            application.ModalPopped += (s, e) => e.Modal.SendDisappearing();
            ShowMainPage();
        }

        // A view takes or leaves the focus when the app asks (Focused and Unfocused follow), as the phone's view does.
        // A view that is hidden, or sits in what is hidden, loses the focus, as the phone's view does.
        private static void LoseFocusWhenHidden(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName && sender is VisualElement { IsVisible: false } hidden)
            {
                void Unfocus(Element element)
                {
                    if (element is VisualElement { IsFocused: true } view)
                    {
                        ((IVisualElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    }
                    foreach (var child in ((IElementController)element).LogicalChildren)
                    {
                        Unfocus(child);
                    }
                }
                Unfocus(hidden);
            }
        }

        private static void FocusChange(object sender, VisualElement.FocusRequestArgs e)
        {
            ((IVisualElementController)sender).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }

        private static Rectangle FullScreen => new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);

        private static void Enable(Element element)
        {
            if (element is VisualElement view)
            {
                view.Platform = NativeViews;
                view.IsPlatformEnabled = true;
                view.FocusChangeRequested -= FocusChange;
                view.FocusChangeRequested += FocusChange;
                view.PropertyChanged -= LoseFocusWhenHidden;
                view.PropertyChanged += LoseFocusWhenHidden;
            }
            if (element is IScrollViewController scroller)
            {
                scroller.ScrollToRequested -= ScrollTo;
                scroller.ScrollToRequested += ScrollTo;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Enable(child);
            }
        }

        /// <summary>A scroll view scrolls at once where the app asks, and says so (ScrollToAsync returns).</summary>
        private static void ScrollTo(object sender, ScrollToRequestedEventArgs e)
        {
            // The scroll always jumps to its target, whatever e.ShouldAnimate asks. Android
            // animates the scroll when ShouldAnimate is set.
            var scroller = (IScrollViewController)sender;
            var to = e.Mode == ScrollToMode.Element ? scroller.GetScrollPositionForElement((VisualElement)e.Element, e.Position) : new Point(e.ScrollX, e.ScrollY);
            scroller.SetScrolledPosition(to.X, to.Y);
            scroller.SendScrollFinished();
        }

        private static void Attach(Page page, Rectangle bounds)
        {
            if (page == null)
            {
                return;
            }
            Enable(page);
            page.Layout(bounds);
            string child = page is NavigationPage || page is TabbedPage || page is CarouselPage ? "CurrentPage" : page is FlyoutPage ? "Detail" : null;
            if (child == null)
            {
                return;
            }
            Page Current() => page is FlyoutPage flyout ? flyout.Detail : (Page)page.GetType().GetProperty(child).GetValue(page);
            // The navigation bar counts as a fixed 56 units tall here. On the 411 by 891 screen, a
            // page under a bar gets 411 by 835, and a page with the bar hidden gets the whole
            // screen.
            Rectangle Inner() => page is NavigationPage && Current() != null && NavigationPage.GetHasNavigationBar(Current())
                ? new Rectangle(bounds.X, bounds.Y + 56, bounds.Width, bounds.Height - 56)
                : bounds;
            page.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == child)
                {
                    Current()?.SendDisappearing();
                }
            };
            page.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == child)
                {
                    Attach(Current(), Inner());
                    Current()?.SendAppearing();
                }
            };
            Attach(Current(), Inner());
        }

        /// <summary>Creates the native view for an element, through the renderer registered for its type.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, global::Android.Content.Context context)
        {
            // An element type with no registered renderer makes CreateInstance throw here. Forms
            // on Android falls back to a default renderer in that case.
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    internal sealed class HeadlessPlatform : IPlatform
    {
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => Device.PlatformServices.GetNativeSize(view, widthConstraint, heightConstraint);
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(global::Android.Content.Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => Control = control;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(global::Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new global::Android.Widget.EditText(Context));
                }
                Control.Text = e.NewElement.SelectedItem?.ToString() ?? e.NewElement.Title;
            }
            base.OnElementChanged(e);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
            => new global::Android.Graphics.Color((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
    }

    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen is fixed at 1080 by 2340 pixels with a scaling factor of 2.625, which gives
        /// about 411 by 891 units for layout. Forms on Android reads these figures from the
        /// device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
        public override double ScalingFactor => 2.625;
    }

    internal sealed class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style Text(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            return new ResourceDictionary
            {
                { Device.Styles.TitleStyleKey, Text(24) },
                { Device.Styles.SubtitleStyleKey, Text(16) },
                { Device.Styles.BodyStyleKey, Text(14) },
                { Device.Styles.CaptionStyleKey, Text(12) },
                { Device.Styles.ListItemTextStyleKey, Text(16) },
                { Device.Styles.ListItemDetailTextStyleKey, Text(14) },
            };
        }
    }

    /// <summary>Forms' animation clock, ticking on the main loop while animations run.</summary>
    internal sealed class HeadlessTicker : Ticker
    {
        private bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            var last = SystemClock.UptimeMillis();
            void Tick()
            {
                if (enabled)
                {
                    var now = SystemClock.UptimeMillis();
                    SendSignals((int)(now - last));
                    last = now;
                    Looper.MainLooper.Post(Tick, 16);
                }
            }
            Looper.MainLooper.Post(Tick, 16);
        }

        protected override void DisableTimer() => enabled = false;
    }

    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
        /// <summary>
        /// The theme is always Light here. On Android it follows the phone's dark theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Fire()
            {
                if (callback())
                {
                    Looper.MainLooper.Post(Fire, (long)interval.TotalMilliseconds);
                }
            }
            Looper.MainLooper.Post(Fire, (long)interval.TotalMilliseconds);
        }

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
            => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessIsolatedStorage();

        /// <summary>
        /// The URI is only recorded in OpenedUris. On Android, Forms starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Platform.OpenedUris.Add(uri);

        public void QuitApplication() => Platform.QuitRequested = true;

        /// <summary>A view's size as the phone would measure it: its text in lines of the font's size, or a
        /// control's usual size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            double fontSize;
            double padding = 0;
            switch (view)
            {
                case Label label: text = label.FormattedText?.ToString() ?? label.Text; fontSize = label.FontSize; break;
                case Button button: text = button.Text; fontSize = button.FontSize; padding = 16; break;
                case Entry entry: text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text; fontSize = entry.FontSize; padding = 12; break;
                case Editor editor: text = string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text; fontSize = editor.FontSize; padding = 12; break;
                case Picker picker: text = picker.SelectedItem?.ToString() ?? picker.Title; fontSize = picker.FontSize; padding = 12; break;
                case DatePicker datePicker: text = datePicker.Date.ToString(datePicker.Format); fontSize = datePicker.FontSize; padding = 12; break;
                case TimePicker timePicker: text = SystemClock.Now.Date.Add(timePicker.Time).ToString(timePicker.Format); fontSize = timePicker.FontSize; padding = 12; break;
                case Switch _: return new SizeRequest(new Size(51, 31));
                default: return new SizeRequest(new Size(40, 40));
            }
            // Sizes are estimated here, not measured. Each character counts as 0.55 of the font
            // size wide and each line as 1.3 of it high. A 10-character label at size 14 asks for
            // 77 by 18.2 when it fits, and wraps into more lines when the width constraint is
            // smaller.
            var natural = (text ?? string.Empty).Length * fontSize * 0.55;
            var width = double.IsInfinity(widthConstraint) || natural + 2 * padding <= widthConstraint ? natural : Math.Max(widthConstraint - 2 * padding, 1);
            var lines = natural > 0 ? Math.Ceiling(natural / width) : 1;
            return new SizeRequest(new Size(width + 2 * padding, lines * fontSize * 1.3 + 2 * padding), new Size(fontSize, fontSize * 1.3));
        }

        /// <summary>Forms' cache of downloaded images, in the app's data folder.</summary>
        private sealed class HeadlessIsolatedStorage : IIsolatedStorageFile
        {
            private static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage");
            private static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>Xamarin.Essentials' Android entry points (the rest of Essentials is its own stand-in assembly).</summary>
    public static class Platform
    {
        private static global::Android.App.Activity initActivity;

        public static global::Android.App.Activity CurrentActivity => global::Android.App.Application.Instance.CurrentActivity ?? initActivity;

        public static void Init(global::Android.App.Activity activity, Bundle bundle) => initActivity = activity;

        /// <summary>The last permission answer handed on by the activity.</summary>
        public static (int RequestCode, string[] Permissions, global::Android.Content.PM.Permission[] GrantResults)? LastPermissionsResult { get; private set; }

        /// <summary>
        /// Only the last answer is kept here. Essentials on Android passes the answer on to
        /// complete the pending permission request.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
            => LastPermissionsResult = (requestCode, permissions, grantResults);
    }
}
