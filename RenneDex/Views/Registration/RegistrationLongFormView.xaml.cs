/*
 * Code-behind for the long registration form. It binds the injected view model, hands it the
 * date-of-birth picker, wires the back button and limits the picker's dates. Zip-code focus and
 * date-picker focus are passed on as view-model flags, and zip-code availability is rechecked each
 * time the page appears.
 */
using RenneDex.ViewModels.Registration;
using RenneDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationLongFormView : ContentPage
    {
        private readonly RegistrationLongFormViewModel _viewModel;

        public RegistrationLongFormView(RegistrationLongFormViewModel viewModel)
        {
            InitializeComponent();
            // One instance serves as both binding context and field, so handlers and bindings
            // share state.
            BindingContext = _viewModel = viewModel;
            _viewModel.DateOfBirthPickerEntry = DateOfBirthPicker;
            AutoFacResolver.Resolve<App>().EnableBackButton(this, _viewModel.OnBackClicked);
            // Selectable dates run from 1900-01-01 through today.
            DateOfBirthPicker.MaximumDate = System.DateTime.Today;
            DateOfBirthPicker.MinimumDate = new System.DateTime(1900, 1, 1);
            // apply keyboard effect to move on next entry on return button click
            ZipCodeEntry.Effects.Add(Effect.Resolve("Effects.KeyboardEntryNextEffect"));
        }
        protected override void OnAppearing()
        {
            // Case-insensitive substring test, so a location such as "united states east" enables
            // the zip code.
            _viewModel.IsZipCodeEnabled = HttpServiceUtils.APILocation.ToUpperInvariant().Contains("United States".ToUpperInvariant());
            // Cleared on every appearance so commands can run again after returning to this page.
            _viewModel.ExecutingCommand = false;
            base.OnAppearing();
        }
        private void ZipCodeEntry_OnFocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            _viewModel.IsZipCodeFocused = true;
        }

        private void ZipCodeEntry_OnUnfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            _viewModel.IsZipCodeFocused = false;
        }

        private void DateOfBirthPicker_OnFocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Set on focus alone, not on a confirmed date, and never reset in this file.
            _viewModel.WasDateOfBirthSelected = true;
        }
    }
}
