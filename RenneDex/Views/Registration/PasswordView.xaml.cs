/*
 * Password entry page for registration. It binds to the view model it is given. Each time it
 * appears, it loads the eye icon, colours and binds the show/hide label, makes that label
 * tappable, sets the view model's ExecuteNext flag and sends a screen-view event. Focus handlers
 * on both password fields hide the explanation text while either field is being edited.
 */
using Xamarin.Forms;
using RenneDex.ViewModels.Registration;
using RenneDex.Services;
using RenneDex.DeviceInterface;

namespace RenneDex.Views.Registration
{
    public partial class PasswordView : ContentPage
    {
        readonly PasswordViewModel viewModel;
        /// <summary>
        /// OnAppearing runs every time the page is shown, so this flag keeps the tap recognizer
        /// from being attached more than once.
        /// </summary>
        bool showHideTapAdded;
        public PasswordView(PasswordViewModel vm)
        {
            InitializeComponent();
            // With a null view model, BindingContext stays unset and viewModel stays null, which
            // OnAppearing checks for.
            if (vm != null)
            {
                this.viewModel = vm;
                BindingContext = viewModel;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            SVGServices.LoadImageFromFile(EyeSVG, "RenneDex.Graphics.eye_locked.svg", (Color)Application.Current.Resources["branelin_green"]);

            // When the key is missing, TryGetValue leaves greenColor null, so the label falls back
            // to Color.Green.
            Application.Current.Resources.TryGetValue("branelin_green", out object greenColor);
            Show.TextColor = (Color)(greenColor ?? Color.Green);
            // These bindings resolve against the page's BindingContext, so they take ShowHideText
            // and ShowCommand from the view model.
            Show.SetBinding(Label.FormattedTextProperty, new Binding("ShowHideText"));
            TapGestureRecognizer showHideTapGestureRecognizer = new TapGestureRecognizer();
            showHideTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowCommand"));
            // A recognizer is built on every appearance, but only the first one is ever added to
            // the label.
            if (!showHideTapAdded)
            {
                Show.GestureRecognizers.Add(showHideTapGestureRecognizer);
                showHideTapAdded = true;
            }

            if (viewModel != null)
            {
                viewModel.ExecuteNext = true;
            }

            // Sends the event with the device id from the resolved App as a property.
            DependencyService.Get<ICleverTapService>().TrackEvent("Viewed Password screen", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);
        }
        void CreatePass_Focused(object sender, FocusEventArgs e)
        {
            // The explanation reappears when the field loses focus.
            PassExplanation.IsVisible = false;
        }
        void CreatePass_Unfocused(object sender, FocusEventArgs e)
        {
            PassExplanation.IsVisible = true;
        }
        void ConfirmPass_Focused(object sender, FocusEventArgs e)
        {
            PassExplanation.IsVisible = false;
        }
        void ConfirmPass_Unfocused(object sender, FocusEventArgs e)
        {
            PassExplanation.IsVisible = true;
        }
    }
}
