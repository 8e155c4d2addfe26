/*
 * Builds a month grid of day cells, each a small Grid that stacks an SVG star under a day-number
 * label. The star is loaded only when the stored usage history maps that date to one of four
 * recognized status strings. InitUsageHistory replaces that history, and UpdateCalendar then
 * rebuilds the whole grid for the given month. Tapping the month label switches between the
 * current month and the previous one, using the shared _currentMonth flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RenneDex.Extensions;
using RenneDex.Services;
using RenneDex.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarView : ContentView
    {
        private const string ExerciseNotCurrentLevel = "NotCurrentLevel";
        private const string ExerciseParticipated = "Participated";
        private const string ExerciseAttempted = "Attempted";
        public const string ExerciseSuccess = "Success";

        private bool _currentMonth;
        /// <summary>
        /// Lookups use dates built from year, month and day only, so a key that carries a time of
        /// day never matches.
        /// </summary>
        private readonly Dictionary<DateTime, string> _usageHistory;

        public CalendarView()
        {
            InitializeComponent();
            _usageHistory = new Dictionary<DateTime, string>();
        }

        public void InitUsageHistory(Dictionary<DateTime, string> usageHistory)
        {
            _usageHistory.Clear();
            _usageHistory.AddRange(usageHistory);
        }

        public void UpdateCalendar(DateTime dateTime)
        {
            var row = 0;
            var culture = AppResources.Culture ?? new CultureInfo("en");

            // Only the month number is compared. When true, the header gets a leading "< ";
            // otherwise it gets a trailing " >".
            _currentMonth = dateTime.Month == DateTime.Now.Month;
            DateRangeText.Text = string.Format(culture,
                (_currentMonth ? "< " : "") + dateTime.ToString("Y", culture) + (_currentMonth ? "" : " >"));

            // The column comes from DayOfWeek (Sunday 0 to Saturday 6), and the row advances after
            // each Saturday. If day 1 is a Wednesday, it goes to row 0, column 3, and day 5 (a
            // Sunday) goes to row 1, column 0.
            for (var i = 1; i <= DateTime.DaysInMonth(dateTime.Year, dateTime.Month); i++)
            {
                var day = new DateTime(dateTime.Year, dateTime.Month, i);

                var dayColor = Color.Black;
                if (Application.Current.Resources.TryGetValue("GreyScale_Grey_G500", out var dayColorValue))
                {
                    dayColor = (Color) dayColorValue;
                }

                var usage = new SVGControl();
                var label = new Label
                {
                    FontSize = 22,
                    TextColor = dayColor,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };

                if (_usageHistory != null && _usageHistory.ContainsKey(day))
                {
                    _usageHistory.TryGetValue(day, out var usageValue);

                    // Any other value leaves the SVGControl with no image, so the cell shows only
                    // the number.
                    if (usageValue == ExerciseNotCurrentLevel ||
                        usageValue == ExerciseParticipated ||
                        usageValue == ExerciseAttempted ||
                        usageValue == ExerciseSuccess)
                    {
                        SVGServices.LoadImageFromFile(usage, "RenneDex.Graphics.Star3.svg", Color.Yellow);
                    }
                }

                label.Text = day.Date.Day.ToString(culture);
                if (i == 1)
                {
                    // Old cells are removed only when day 1 is handled, just before the new
                    // month's cells are added.
                    CalendarGrid.Children.Clear();
                }

                var layout = new Grid();

                // Today is found by day of year alone and marked bold and underlined.
                if (day.DayOfYear == DateTime.Now.DayOfYear)
                {
                    label.FontFamily = "BoldFont";
                    label.TextDecorations = TextDecorations.Underline;
                }
                else
                {
                    label.FontFamily = "RegularFont";
                }

                layout.Children.Add(usage);
                layout.Children.Add(label);

                usage.HeightRequest = 45;

                Grid.SetRow(layout, row);
                Grid.SetColumn(layout, (int) day.DayOfWeek);

                CalendarGrid.Children.Add(layout);

                if (day.DayOfWeek == DayOfWeek.Saturday)
                {
                    row++;
                }
            }
        }

        void MonthLabel_OnTapped(object sender, EventArgs e)
        {
            // The flag is flipped first to pick the month. From the current month a tap shows last
            // month, and a second tap returns. UpdateCalendar then sets the flag again from the
            // month it shows.
            _currentMonth = !_currentMonth;
            UpdateCalendar(_currentMonth ? DateTime.Now : DateTime.Now.AddMonths(-1));
        }
    }
}
