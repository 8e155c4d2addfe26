/*
 * Shows a loading popup with a spinner and message, styled either as a splash screen with a
 * background image and logo or as a white text frame over a clear or white backdrop. SetText
 * stores the message and the splash and backdrop flags, and OnAppearing reads those flags, so
 * SetText must run before the page appears for them to apply. The message starts invisible and a
 * one-shot timer reveals it after three seconds.
 */
using Rg.Plugins.Popup.Pages;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.Extensions;
using RenneDex.Services;

namespace RenneDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityPopupView : PopupPage
    {
        private bool _showBackSplash;
        private bool _opaqueBackground;
        private Timer _delayLoadingText;

        public ActivityPopupView(bool showBackSplash)
        {
            InitializeComponent();

            // The argument only controls whether the logo image is loaded; whether the logo is
            // shown is decided in OnAppearing from the flag set by SetText.
            if (showBackSplash)
            {
                SVGServices.LoadImageFromFile(SplashLogo, "RenneDex.Graphics.branelin-logo-moss.svg",Color.FromRgb(159,202,129));
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Spinner.IsRunning = true;
            ActivityLabel.Opacity = 0;

            DelayLoadingText(true);

            if(_showBackSplash)
            {
                Color branchColor = Color.FromHex("#2F6868");

                object resource;
                // A "SplashColor" application resource replaces the default colour; the cast
                // requires that resource to be a Color.
                if (Xamarin.Forms.Application.Current.Resources.TryGetValue("SplashColor", out resource))
                {
                    branchColor = (Color)resource;
                }

                MyActivityPopup.BackgroundColor = branchColor;
                SplashBack.IsVisible = true;
                SplashLogo.IsVisible = true;

                ActivityLabel.TextColor = Color.Black;
                Spinner.Color = Color.Black;
                TextFrame.BorderColor = Color.Transparent;
                TextFrame.BackgroundColor = Color.Transparent;
                TextFrame.HasShadow = false;

                SplashBack.Source = Xamarin.Forms.ImageSource.FromResource("RenneDex.Graphics.splashBackground.png");
                SplashBack.Aspect = Aspect.Fill;
            }
            else
            {
                MyActivityPopup.BackgroundColor = _opaqueBackground ? Color.FromHex("#FFFFFFFF") : Color.Transparent;
                SplashBack.IsVisible = false;
                SplashLogo.IsVisible = false;
                ActivityLabel.TextColor = Color.Black;
                Spinner.Color = Color.Black;
                TextFrame.BackgroundColor = Color.White;
                TextFrame.Opacity = 0.9;
            }
        }
        public void SetText(bool showBackSplash = false, bool opaqueBackground = false, string message = null)
        {
            _showBackSplash = showBackSplash;      
            // A null message falls back to the localized loading text.
            this.ActivityLabel.Text = message ?? Strings.AppResources.LoadingScreenText;
            _opaqueBackground = opaqueBackground;
        }

        public void DelayLoadingText(bool displayLoadingText)
        {
            // A period of 0 makes the timer fire once, 3000 ms later; the field keeps the timer so
            // its callback can dispose it.
            _delayLoadingText = new Timer(OnDelayLoadingText, displayLoadingText, 3000, 0);
        }

        private void OnDelayLoadingText(object state)
        {
            _delayLoadingText.Dispose();
            // Timer callbacks run off the UI thread, so the opacity change is posted to the main
            // thread; true gives 1, false gives 0.
            Device.BeginInvokeOnMainThread(() => ActivityLabel.Opacity = (bool)state ? 1 : 0);
        }
    }
}
