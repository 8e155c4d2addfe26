/*
 * Holds the state of a 12-hour clock picker as three indices (hour, quarter-hour minute, AM/PM),
 * each with an ObservableCollection<bool> of flags in which false marks the selected button. The
 * constructor starts from the cached reminder time or the current time. The three commands pass an
 * index string to handlers that reset the flags, mark the chosen one and call SetDateDisplay,
 * which rebuilds SelectedTime and TimeDisplay from the indices. IsExecuting is set around each
 * handler and re-evaluates every command's CanExecute, so commands stay disabled while a handler
 * runs.
 */
using RenneDex.DataAccess.Services;
using RenneDex.Extensions;
using RenneDex.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Command = Xamarin.Forms.Command;

namespace RenneDex.Controls.ViewModels
{
    public class BranelinTimeSelectViewModel
        : ViewModel
    {
        private string _timeDisplay;
        public string TimeDisplay
        {
            get => _timeDisplay;
            set => Set(ref _timeDisplay, value);
        }

        public DateTime SelectedTime { get; private set; }

        public BranelinTimeSelectViewModel(IDataCache dataCache)
        {
            // With no cache or no stored reminder time, this uses today's date plus the current
            // time of day passed through RoundTimeSpanDown with a 15-minute step.
            var time = dataCache?.ReminderTime
                ?? DateTimeOffset.Now.Date.Add(DateTimeOffset.Now.TimeOfDay.RoundTimeSpanDown(TimeSpan.FromMinutes(15)));

            // Hour % 12 is always 0 to 11, so it is always found. 13:00 gives 1 at index 0, while
            // 0:00 and 12:00 give 0 at index 11.
            _selectedHourIndex = HourValues.IndexOf(time.Hour % 12);
            // A stored minute off the quarter hours, such as 40, isn't found and falls back to
            // index 0, so the picker shows :00 rather than the nearest quarter.
            var minute = MinuteValues.IndexOf(time.Minute);
            if (minute == -1)
                minute = 0;
            _selectedMinuteIndex = minute;
            _selectedAmPmIndex = time.Hour < 12 ? 0 : 1;

            // The commands' CanExecute reads these flags, so the current selection starts out
            // disabled.
            HourUnselected[_selectedHourIndex] = false;
            MinuteUnselected[_selectedMinuteIndex] = false;
            AmPmUnselected[_selectedAmPmIndex] = false;

            SetDateDisplay();

            // CanExecute parses the command parameter as an index and allows it only when that
            // button isn't already selected and no handler is running.
            _hourSelectedCommand = new Command<string>(OnHourSelected, value => !IsExecuting && HourUnselected[int.Parse(value)]);
            _minuteSelectedCommand = new Command<string>(OnMinuteSelected, value => !IsExecuting && MinuteUnselected[int.Parse(value)]);
            _amPmSelectedCommand = new Command<string>(OnAmPmSelected, value => !IsExecuting && AmPmUnselected[int.Parse(value)]);
        }

        public ICommand HourSelectedCommand
        {
            get
            {
                // The command is recreated here only if it has been set to null; the constructor
                // fills it first.
                if (_hourSelectedCommand is null)
                {
                    _hourSelectedCommand = new Command<string>(OnHourSelected, value => !IsExecuting && HourUnselected[int.Parse(value)]);
                }
                return _hourSelectedCommand;
            }
            set
            {
                Set(ref _hourSelectedCommand, value);
            }
        }

        public ICommand MinuteSelectedCommand
        {
            get
            {
                if (_minuteSelectedCommand is null)
                {
                    _minuteSelectedCommand = new Command<string>(OnMinuteSelected, value => !IsExecuting && MinuteUnselected[int.Parse(value)]);
                }
                return _minuteSelectedCommand;
            }
            set
            {
                Set(ref _minuteSelectedCommand, value);
            }
        }

        public ICommand AmPmSelectedCommand
        {
            get
            {
                if (_amPmSelectedCommand is null)
                {
                    _amPmSelectedCommand = new Command<string>(OnAmPmSelected, value => !IsExecuting && AmPmUnselected[int.Parse(value)]);
                }
                return _amPmSelectedCommand;
            }
            set
            {
                Set(ref _amPmSelectedCommand, value);
            }
        }

        /// <summary>
        /// Each flag collection is index-aligned with its values array. HourValues lists 0 last, so
        /// index 11 stands for twelve o'clock, which SetDateDisplay turns into hour 0 (12 AM) or
        /// hour 12 (12 PM).
        /// </summary>
        public ObservableCollection<bool> HourUnselected { get; } = new ObservableCollection<bool> { true, true, true, true, true, true, true, true, true, true, true, true };
        private readonly int[] HourValues = new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 0 };

        public ObservableCollection<bool> MinuteUnselected { get; } = new ObservableCollection<bool> { true, true, true, true };
        private readonly int[] MinuteValues = new[] { 0, 15, 30, 45 };

        public ObservableCollection<bool> AmPmUnselected { get; } = new ObservableCollection<bool> { true, true };

        /// <summary>
        /// Applies AM/PM, then hour, then minute through the same handlers the buttons use. Each
        /// handler rebuilds the display, so TimeDisplay passes through intermediate values before
        /// the last call.
        /// </summary>
        public void SetSelectedTime(TimeSpan? time)
        {
            if (time == null)
                time = DateTimeOffset.Now.TimeOfDay.RoundTimeSpanDown(TimeSpan.FromMinutes(15));

            OnAmPmSelected((time.Value.Hours >= 12 ? 1 : 0).ToString());

            // Maps the 24-hour value onto the 0 to 11 hour values: 15 becomes 3 at index 2, and 12
            // becomes 0 at index 11.
            var h = time.Value.Hours >= 12 ? time.Value.Hours - 12 : time.Value.Hours;
            var hourIndex = HourValues.IndexOf(h);
            OnHourSelected(hourIndex.ToString());

            var minute = time.Value.Minutes;
            // Minutes off the quarter hours fall back to index 0, as in the constructor.
            var minuteIndex = MinuteValues.IndexOf((m) => m == minute);
            if (minuteIndex == -1)
                minuteIndex = 0;
            OnMinuteSelected(minuteIndex.ToString());

            SetDateDisplay();
        }

        private int _selectedHourIndex;
        private int _selectedMinuteIndex;
        private int _selectedAmPmIndex;
        private ICommand _hourSelectedCommand;
        private ICommand _minuteSelectedCommand;
        private ICommand _amPmSelectedCommand;

        private void OnHourSelected(string selectedIndexStr)
        {
            // Setting IsExecuting first disables all three commands until the finally block resets
            // it. That reset happens even when int.Parse throws on a non-numeric string or the
            // index is past the end of the collection.
            IsExecuting = true;
            try
            {
                int selectedIndex = int.Parse(selectedIndexStr);

                // Every flag is reset before the chosen one is cleared, so after a successful run
                // only one hour is marked selected.
                for (var i = 0; i < HourUnselected.Count; i++)
                {
                    HourUnselected[i] = true;
                }

                _selectedHourIndex = selectedIndex;
                HourUnselected[selectedIndex] = false;
                //also forces UI to update properly
                NotifyPropertyChanged(nameof(HourUnselected));

                SetDateDisplay();
            }
            finally
            {
                IsExecuting = false;
            }
        }

        private void OnMinuteSelected(string selectedIndexStr)
        {
            IsExecuting = true;
            try
            {
                int selectedIndex = int.Parse(selectedIndexStr);

                for (var i = 0; i < MinuteUnselected.Count; i++)
                {
                    MinuteUnselected[i] = true;
                }

                _selectedMinuteIndex = selectedIndex;
                MinuteUnselected[selectedIndex] = false;
                //also forces UI to update properly
                NotifyPropertyChanged(nameof(MinuteUnselected));

                SetDateDisplay();
            }
            finally
            {
                IsExecuting = false;
            }
        }

        private void OnAmPmSelected(string selectedIndexStr)
        {
            IsExecuting = true;
            try
            {
                int selectedIndex = int.Parse(selectedIndexStr);

                AmPmUnselected[0] = true;
                AmPmUnselected[1] = true;

                _selectedAmPmIndex = selectedIndex;
                AmPmUnselected[selectedIndex] = false;
                //also forces UI to update properly
                NotifyPropertyChanged(nameof(AmPmUnselected));

                SetDateDisplay();
            }
            finally
            {
                IsExecuting = false;
            }
        }

        private void SetDateDisplay()
        {
            // Adds 12 for PM. Index 2 (3) with PM gives 15, shown as 3:00 PM; index 11 (0) with AM
            // gives 0, shown as 12:00 AM.
            var h = HourValues[_selectedHourIndex] + (_selectedAmPmIndex * 12);

            // Only the time of day in SelectedTime is meaningful; the date part is fixed.
            SelectedTime = new DateTime(2000, 1, 1, h, MinuteValues[_selectedMinuteIndex], 0);
            TimeDisplay = SelectedTime.ToString("h:mm tt");
        }

        private bool _isExecuting;
        /// <summary>
        /// Every change re-raises CanExecuteChanged on all three commands through their getters. A
        /// command replaced with an ICommand that isn't a Command is skipped by the as-cast.
        /// </summary>
        private bool IsExecuting
        {
            get { return _isExecuting; }
            set
            {
                _isExecuting = value;
                (HourSelectedCommand as Command)?.ChangeCanExecute();
                (MinuteSelectedCommand as Command)?.ChangeCanExecute();
                (AmPmSelectedCommand as Command)?.ChangeCanExecute();
            }
        }
    }
}
