/*
 * Shows the countdown before an exercise, in seconds, the way the timer settings word it.
 */
using System;
using System.Globalization;
using RenneDex.Strings;
using Xamarin.Forms;

namespace RenneDex.Views.Menu
{
    /// <summary>
    /// Turns a countdown value into display text. The value is rounded to whole seconds; exactly
    /// one second uses its own singular string, and any other count is formatted into the plural
    /// pattern. Converting back is not supported.
    /// </summary>
    public class DisplayCountdownConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value counts as 0. Math.Round rounds halves to even, so 2.5 gives 2 and 3.5
            // gives 4. A non-numeric string throws FormatException.
            var seconds = (int)Math.Round(System.Convert.ToDouble(value ?? 0, culture));
            return seconds == 1
                ? AppResources.Settings_Countdown1SecSelected
                : string.Format(AppResources.Settings_CountdownSelected, seconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
