/*
 * Drives a three-field date entry (month, day, year) whose field order follows the user's culture.
 * As the user types, ValidateUserDateInput moves focus ahead once a field's value can take no more
 * digits. On Return in the year field, OnReturn checks month, day and year in turn, writes the
 * first error into ErrorMessageText and restyles the faulty entry. Only when all three pass and
 * form a real calendar date does it run ReturnYearCommand. The entry controls, styles and
 * ReturnYearCommand are assigned from outside and must be set before the validation methods run.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Text.RegularExpressions;
using RenneDex.AppTracking;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.Controls.ViewModels
{
    public class DatePickerControlViewModel : RenneDex.ViewModels.ViewModel
    {
        private readonly IDebugService _debugService;

        /// <summary>
        /// Accepted birth-year window relative to the current year Y: from Y-120 up to Y-4.
        /// </summary>
        private const int MaxYearOffset = 120;
        private const int MinYearOffset = 4;

        private bool _isDayFirst;
        private int _monthColumn;

        public int MonthColumn
        {
            get => _monthColumn;
            set { Set(ref _monthColumn, value); }
        }

        /// <summary>
        /// Defaults to month-first layout (month column 0, day column 1) until Init says otherwise.
        /// </summary>
        private int _dayColumn = 1;

        public int DayColumn
        {
            get => _dayColumn;
            set { Set(ref _dayColumn, value); }
        }

        private ICommand _returnCommand;

        public ICommand ReturnCommand
        {
            get
            {
                if (_returnCommand == null)
                {
                    _returnCommand = MakeReturnCommand();
                }

                return _returnCommand;
            }
        }

        private ICommand MakeReturnCommand()
        {
            return new Command<DateEntryField>(OnReturn);
        }

        public enum DateEntryField
        {
            Month,
            Day,
            Year
        }

        public EntryControl MonthEntry { get; set; }
        public EntryControl DayEntry { get; set; }
        public EntryControl YearEntry { get; set; }
        public Style EntryStyle { get; set; }
        public Style EntryErrorStyle { get; set; }

        public ICommand ReturnYearCommand { get; set; }

        /// <summary>
        /// Null when any field is not an integer. It is also null when the numbers don't form a
        /// real date, such as month 2 with day 30, which the DateTime constructor rejects with the
        /// caught exception. The three entries must already be assigned.
        /// </summary>
        public DateTime? EnteredDate
        {
            get
            {
                try
                {
                    int month;
                    int day;
                    int year;

                    if (int.TryParse(MonthEntry.Text, out month) &&
                        int.TryParse(DayEntry.Text, out day) &&
                        int.TryParse(YearEntry.Text, out year))
                    {
                        return new DateTime(year, month, day);
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// True only for a real date whose year lies in the inclusive range Y-120 to Y-4, with Y
        /// the current year.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (EnteredDate == null)
                {
                    return false;
                }

                var year = EnteredDate.Value.Year;
                int currentYear = DateTime.Now.Year;
                
                if (year < currentYear - MaxYearOffset || year > currentYear - MinYearOffset)
                {
                    return false;
                }
                
                return true;
            }
        }

        public bool ShowLabels => string.IsNullOrEmpty(ErrorMessageText);
        public bool ShowErrorMessage => !string.IsNullOrEmpty(ErrorMessageText);

        private string errorMessageText;

        /// <summary>
        /// ShowLabels and ShowErrorMessage are derived from this text, so they are notified by hand
        /// on every assignment.
        /// </summary>
        public string ErrorMessageText
        {
            get => errorMessageText;
            set
            {
                Set(ref errorMessageText, value);
                NotifyPropertyChanged(nameof(ShowLabels));
                NotifyPropertyChanged(nameof(ShowErrorMessage));
            }
        }

        public DatePickerControlViewModel(IDebugService debugService)
        {
            _debugService = debugService;
            _returnCommand = MakeReturnCommand();
        }

        /// <summary>
        /// Only the exact culture "en-NZ" switches to day-first order, which swaps the grid columns
        /// of the month and day fields. Any other value, including null, gives month-first.
        /// </summary>
        public void Init(string userCulture)
        {
            if (userCulture == "en-NZ")
            {
                _isDayFirst = true;
                MonthColumn = 1;
                DayColumn = 0;
            }
            else
            {
                _isDayFirst = false;
                MonthColumn = 0;
                DayColumn = 1;
            }
        }

        public void SetFirstEntry()
        {
            if (_isDayFirst)
            {
                DayEntry?.Focus();
            }
            else
            {
                MonthEntry?.Focus();
            }
        }

        public void SetDateDisplayed(DateTime date)
        {
            MonthEntry.Text = date.Month.ToString();
            DayEntry.Text = date.Day.ToString();
            YearEntry.Text = date.Year.ToString();
        }

        /// <summary>
        /// All characters except digits and '.' are stripped first. If nothing parsable remains,
        /// such as an empty entry or "1.5", the error is tracked and focus stays put.
        /// </summary>
        public void ValidateUserDateInput(DateEntryField dateEntryField, string newValue)
        {
            string inputNumberString = Regex.Replace(newValue, "[^0-9.]", "");
            
            if (!int.TryParse(inputNumberString, out var number))
            {
                _debugService.TrackError(new InvalidCastException("Unable to parse " + inputNumberString + " to int."));
                return;
            }

            switch (dateEntryField)
            {
                case DateEntryField.Month:
                    CheckMonthEntryDone(number, inputNumberString);
                    break;

                case DateEntryField.Day:
                    CheckDayEntryDone(number, inputNumberString);
                    break;

                case DateEntryField.Year:
                    CheckYearEntryDone(number);
                    break;
            }
        }

        /// <summary>
        /// Focus order is Month→Day→Year for month-first and Day→Month→Year for day-first. There is
        /// no Year case, so a call for Year moves no focus.
        /// </summary>
        private void SelectNextField(DateEntryField currentField)
        {
            switch (currentField)
            {
                case DateEntryField.Month:
                    if (_isDayFirst)
                    {
                        YearEntry?.Focus();
                    }
                    else
                    {
                        DayEntry?.Focus();
                    }

                    break;

                case DateEntryField.Day:
                    if (_isDayFirst)
                        MonthEntry?.Focus();
                    else
                        YearEntry?.Focus();
                    break;
            }
        }

        private void CheckMonthEntryDone(int number, string inputNumberString)
        {
            // "1" waits because 10–12 may follow. "2" through "9" and any two-digit value above 1
            // advance, and so does the explicit "01". "0" alone waits.
            if (number > 1 || inputNumberString == "01")
            {
                SelectNextField(DateEntryField.Month);
            }
        }

        /// <summary>
        /// On success the month is rewritten as two digits ("3" becomes "03") and the error text is
        /// cleared. Every path refreshes ReturnYearCommand's can-execute state when it is an
        /// AsyncCommand.
        /// </summary>
        public bool IsMonthEntryValid(string numberText)
        {
            if (string.IsNullOrWhiteSpace(numberText))
            {
                MonthEntry.Style = EntryErrorStyle;
                ErrorMessageText = AppResources.Error_InputBlank;
                (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
                return false;
            }

            if (!int.TryParse(numberText, out int number) || number > 12 || number < 1)
            {
                ErrorMessageText = string.Format(AppResources.Error_LooksWrong, AppResources.Month.ToLower());
                MonthEntry.Style = EntryErrorStyle;
                (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
                return false;
            }

            ErrorMessageText = string.Empty;

            MonthEntry.Text = string.Format("{0:D2}", number);
            MonthEntry.Style = EntryStyle;
            (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
            return true;
        }

        private void CheckDayEntryDone(int number, string inputNumberString)
        {
            // "1" to "3" wait because a second digit could still make 10–31. "4" and above
            // advance, and so does a zero-padded entry such as "03".
            if (number >= 4 || (number > 0 && inputNumberString.Length == 2 && inputNumberString[0] == '0'))
            {
                SelectNextField(DateEntryField.Day);
            }
        }

        /// <summary>
        /// Checks only the 1–31 range. Whether the day exists in the chosen month is left to
        /// EnteredDate in OnReturn.
        /// </summary>
        public bool IsDayEntryValid(string numberText)
        {
            if (string.IsNullOrWhiteSpace(numberText))
            {
                DayEntry.Style = EntryErrorStyle;
                ErrorMessageText = AppResources.Error_InputBlank;
                (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
                return false;
            }

            if (!int.TryParse(numberText, out int number) || number > 31 || number < 1)
            {
                DayEntry.Style = EntryErrorStyle;
                ErrorMessageText = string.Format(AppResources.Error_LooksWrong, AppResources.Day.ToLower());
                (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
                return false;
            }

            ErrorMessageText = string.Empty;

            DayEntry.Text = string.Format("{0:D2}", number);
            DayEntry.Style = EntryStyle;
            (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
            return true;
        }

        private void CheckYearEntryDone(int number)
        {
            var year = DateTime.Now.Year;
            // Unlike IsYearEntryValid, both ends here are exclusive, so Y-120 and Y-4 are valid
            // yet do not trigger this call.
            if (number > year - MaxYearOffset && number < year - MinYearOffset)
            {
                SelectNextField(DateEntryField.Year);
            }
        }

        public bool IsYearEntryValid(string numberText)
        {
            if (string.IsNullOrWhiteSpace(numberText))
            {
                YearEntry.Style = EntryErrorStyle;
                ErrorMessageText = AppResources.Error_InputBlank;
                (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
                return false;
            }

            // The year is checked against the inclusive window but, unlike month and day, its text
            // is not reformatted.
            var year = DateTime.Now.Year;

            if (!int.TryParse(numberText, out int number) || number < year - MaxYearOffset ||
                number > year - MinYearOffset)
            {
                YearEntry.Style = EntryErrorStyle;
                ErrorMessageText = string.Format(AppResources.Error_LooksWrong, AppResources.Year.ToLower());
                (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
                return false;
            }

            ErrorMessageText = string.Empty;

            YearEntry.Style = EntryStyle;
            (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();

            return true;
        }

        /// <summary>
        /// Month and Day returns move focus in the same culture-dependent order as SelectNextField.
        /// </summary>
        private void OnReturn(DateEntryField field)
        {
            switch (field)
            {
                case DateEntryField.Month:
                    if (_isDayFirst)
                    {
                        YearEntry?.Focus();
                    }
                    else
                    {
                        DayEntry?.Focus();
                    }

                    break;

                case DateEntryField.Day:
                    if (_isDayFirst)
                    {
                        MonthEntry?.Focus();
                    }
                    else
                    {
                        YearEntry?.Focus();
                    }

                    break;

                case DateEntryField.Year:
                    // The checks are chained so that only the first failing field sets the error
                    // text and style.
                    var monthValid = IsMonthEntryValid(MonthEntry?.Text);
                    if (monthValid)
                    {
                        var dayValid = IsDayEntryValid(DayEntry?.Text);
                        if (dayValid)
                        {
                            var yearValid = IsYearEntryValid(YearEntry?.Text);
                            // Each field passed on its own, but the combination may not exist,
                            // e.g. day 31 with month 04. The day field is blamed in that case.
                            if (yearValid && EnteredDate == null)
                            {
                                DayEntry.Style = EntryErrorStyle;
                                ErrorMessageText = string.Format(AppResources.Error_LooksWrong, AppResources.Day.ToLower());
                                yearValid = false;
                            }
                            if (yearValid)
                            {
                                (ReturnYearCommand as AsyncCommand)?.ChangeCanExecute();
                                // The command gets a null parameter, and the method returns here
                                // so the year entry keeps focus. Every failure path falls through
                                // to unfocus it.
                                ReturnYearCommand?.Execute(null);
                                return;
                            }
                        }
                    }

                    YearEntry?.Unfocus();

                    break;
            }
        }
    }
}
