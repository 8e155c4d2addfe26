/*
 * Shows a reminder time of day as the short local time (e.g. 9:30 AM). The slider gives hours as a
 * number (9.5 is half past nine); a TimeSpan or DateTime is shown as it is.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneDex.Views.NewInstall
{
    public class DisplayTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan time;
            switch (value)
            {
                case TimeSpan span: time = span; break;
                case DateTime date: time = date.TimeOfDay; break;
                case double hours: time = TimeSpan.FromMinutes(Math.Round(hours * 60)); break;
                case int hours: time = TimeSpan.FromHours(hours); break;
                default: return null;
            }
            return DateTime.Today.Add(time).ToString("t", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
