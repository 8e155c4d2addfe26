/*
 * Builds the registration form in code as a vertical stack of name, zip code and date-of-birth
 * inputs, each with its own red error label, ending in a Continue button. Every value, visibility
 * flag and command comes from a binding path on RegistrationLongFormViewModel, so the page
 * resolves them against its own binding context. Invalid flags drive two things at once: a red
 * error label and, through CreateInvalidTrigger, red text in the matching entry.
 */
using System;
using RenneDex.ViewModels.Registration;
using Xamarin.Forms;

namespace RenneDex.Views.Registration
{
    public partial class RegistrationLongFormView : ContentPage
    {
        private View BuildFormLayout()
        {
            var firstNameEntry = new Entry { Placeholder = "First name" };
            // The trigger and the error label below watch the same flag, so the red text and the
            // message always appear and clear together.
            firstNameEntry.Triggers.Add(CreateInvalidTrigger(typeof(Entry), nameof(RegistrationLongFormViewModel.IsFirstNameInvalid)));
            firstNameEntry.SetBinding(Entry.TextProperty, nameof(RegistrationLongFormViewModel.FirstName), BindingMode.TwoWay);

            var firstNameError = new Label { Text = "Please enter your first name", TextColor = Color.Red };
            firstNameError.SetBinding(IsVisibleProperty, nameof(RegistrationLongFormViewModel.IsFirstNameInvalid));

            var lastNameEntry = new Entry { Placeholder = "Last name" };
            lastNameEntry.Triggers.Add(CreateInvalidTrigger(typeof(Entry), nameof(RegistrationLongFormViewModel.IsLastNameInvalid)));
            lastNameEntry.SetBinding(Entry.TextProperty, nameof(RegistrationLongFormViewModel.LastName), BindingMode.TwoWay);

            var lastNameError = new Label { Text = "Please enter your last name", TextColor = Color.Red };
            lastNameError.SetBinding(IsVisibleProperty, nameof(RegistrationLongFormViewModel.IsLastNameInvalid));

            var zipCodeLabel = new Label { Text = "Zip code" };
            // The label is hidden when the flag is false, while the entry below stays visible but
            // disabled, because it binds IsEnabled to the same flag.
            zipCodeLabel.SetBinding(IsVisibleProperty, nameof(RegistrationLongFormViewModel.IsZipCodeEnabled));

            // ZipCodeEntry and DateOfBirthPicker are kept on the page instead of in locals, so
            // other members of the class can reach them after the layout is built.
            ZipCodeEntry = new Entry { Placeholder = "Zip code", Keyboard = Keyboard.Numeric };
            ZipCodeEntry.SetBinding(IsEnabledProperty, nameof(RegistrationLongFormViewModel.IsZipCodeEnabled));
            ZipCodeEntry.Triggers.Add(CreateInvalidTrigger(typeof(Entry), nameof(RegistrationLongFormViewModel.IsZipCodeInvalid)));
            ZipCodeEntry.SetBinding(Entry.TextProperty, nameof(RegistrationLongFormViewModel.ZipCode), BindingMode.TwoWay);
            // The command runs when the user presses return on the numeric keyboard.
            ZipCodeEntry.SetBinding(Entry.ReturnCommandProperty, nameof(RegistrationLongFormViewModel.ZipCodeReturnCommand));

            var zipCodeError = new Label { Text = "Please enter a valid zip code", TextColor = Color.Red };
            zipCodeError.SetBinding(IsVisibleProperty, nameof(RegistrationLongFormViewModel.IsZipCodeInvalid));

            DateOfBirthPicker = new DatePicker();
            DateOfBirthPicker.SetBinding(DatePicker.DateProperty, nameof(RegistrationLongFormViewModel.DateOfBirth), BindingMode.TwoWay);
            // While no date has been picked, the text is gray; it returns to the normal color once
            // the flag turns true.
            var notSelectedTrigger = new DataTrigger(typeof(DatePicker))
            {
                Binding = new Binding(nameof(RegistrationLongFormViewModel.WasDateOfBirthSelected)),
                Value = false
            };
            notSelectedTrigger.Setters.Add(new Setter { Property = DatePicker.TextColorProperty, Value = Color.Gray });
            DateOfBirthPicker.Triggers.Add(notSelectedTrigger);

            var continueButton = new Button { Text = "Continue" };
            continueButton.SetBinding(Button.CommandProperty, nameof(RegistrationLongFormViewModel.ContinueCommand));

            // Child order is the on-screen top-to-bottom order.
            return new StackLayout
            {
                Children =
                {
                    firstNameEntry,
                    firstNameError,
                    lastNameEntry,
                    lastNameError,
                    zipCodeLabel,
                    ZipCodeEntry,
                    zipCodeError,
                    DateOfBirthPicker,
                    continueButton
                }
            };
        }

        /// <summary>
        /// Whatever targetType is given, the setter changes Entry.TextColorProperty, so the trigger
        /// only works on controls that have that property.
        /// </summary>
        private static DataTrigger CreateInvalidTrigger(Type targetType, string invalidPropertyPath)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding(invalidPropertyPath),
                Value = true
            };
            trigger.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Red });
            return trigger;
        }
    }
}
