/*
 * Reports the device's regional choices: the display locale's country code, whether the clock is
 * 12-hour, and whether the system date pattern puts month before day.
 */
using System;
using Android.App;
using Android.OS;
using Android.Text.Format;
using Java.Text;
using Java.Util;
using RenneDex.DeviceInterface;

[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Droid.Services.LocaleService))]

namespace RenneDex.Droid.Services
{
    public class LocaleService : ILocaleService
    {
        public string GetLocale()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N) // 24 is Nougat
            {
                return Locale.GetDefault(Locale.Category.Display).Country;
            }
            else
            {
                // Before API 24 no country is read.
                return String.Empty;
            }
        }

        public bool Is12HourFormat()
        { 
            var is24HourFormat = DateFormat.Is24HourFormat(Application.Context);

            return !is24HourFormat;
        }

        public bool IsMonthFirstDateFormat()
        {
            var formatter = DateFormat.GetDateFormat(Application.Context) as SimpleDateFormat;

            string pattern= formatter?.ToLocalizedPattern();
            if (pattern == null)
            {
                // If there is no pattern, for example when the formatter is not a
                // SimpleDateFormat, month-first is assumed.
                return true;
            }

            // The search ignores case, so 'M' and 'd' both match. "M/d/yy" gives 0 < 2, so
            // month-first; "dd/MM/yyyy" gives 3 < 0, so false. A pattern with no M gives -1, which
            // counts as month-first.
            int indexOfM = pattern.IndexOf('m', StringComparison.OrdinalIgnoreCase);
            int indexOfD = pattern.IndexOf('d', StringComparison.OrdinalIgnoreCase);

            return (indexOfM < indexOfD);
        }
    }
}
