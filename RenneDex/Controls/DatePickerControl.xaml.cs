/*
 * Lets the user enter a date as separate month, day and year text entries, with validation
 * delegated to a view model resolved through AutoFac. The constructor gives the view model the
 * three entry controls and two styles from this view's resources. Text-change handlers pass each
 * new value to ValidateUserDateInput with the matching field, and unfocus handlers run that
 * field's validity check on the entry's current text.
 */
using RenneDex.Controls.ViewModels;
using RenneDex.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerControl : ContentView
    {
        public DatePickerControlViewModel ViewModel { get; }

        public DatePickerControl()
        {
            InitializeComponent();

            var viewModel = AutoFacResolver.Resolve<DatePickerControlViewModel>();

            // When resolution yields null, ViewModel and BindingContext stay unset, while the
            // keyboard effects below are still attached.
            if (viewModel != null)
            {
                BindingContext = ViewModel = viewModel;

                ViewModel.MonthEntry = MonthEntry;
                ViewModel.DayEntry = DayEntry;
                ViewModel.YearEntry = YearEntry;

                // The as cast gives null when the resource exists but is not a Style.
                ViewModel.EntryStyle = Resources["TimePeriodEntryStyle"] as Style;
                ViewModel.EntryErrorStyle = Resources["TimePeriodEntryErrorStyle"] as Style;
            }
            // A separate Effect instance is resolved for each entry.
            MonthEntry.Effects.Add(Effect.Resolve("Effects.KeyboardEntryEffect"));
            DayEntry.Effects.Add(Effect.Resolve("Effects.KeyboardEntryEffect"));
            YearEntry.Effects.Add(Effect.Resolve("Effects.KeyboardEntryEffect"));
        }

        private void MonthEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.ValidateUserDateInput(DatePickerControlViewModel.DateEntryField.Month, e.NewTextValue);
        }

        private void DayEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.ValidateUserDateInput(DatePickerControlViewModel.DateEntryField.Day, e.NewTextValue);
        }

        private void YearEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.ValidateUserDateInput(DatePickerControlViewModel.DateEntryField.Year, e.NewTextValue);
        }

        private void MonthEntry_OnUnfocused(object sender, FocusEventArgs e)
        {
            // The returned result is not used here.
            ViewModel.IsMonthEntryValid(MonthEntry.Text);
        }
        
        private void DayEntry_OnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.IsDayEntryValid(DayEntry.Text);
        }

        private void YearEntry_OnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.IsYearEntryValid(YearEntry.Text);
        }
    }
}
