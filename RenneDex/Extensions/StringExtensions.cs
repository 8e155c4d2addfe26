using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RenneDex.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// This mainly handles cases where something is formatting incorrectly when one of the values in the format string is NULL.
        /// Convert it to empty string so it doesn't break html.
        /// </summary>
        public static string FirstLetterToUpperCaseOrConvertNullToEmptyString(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            char[] array = s.ToCharArray();

            //Handle the first letter in the string.
            array[0] = char.ToUpper(array[0], CultureInfo.CurrentCulture);

            return new string(array);
        }

        public static string Truncate(this string s, int maxLength)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            return s.Length <= maxLength ? s : s.Substring(0, maxLength);
        }

        /// <summary>
        /// Converts a string reminder time with a full hour and a 15 minute partial hour into
        ///  either a non-military time (setting it into the AM/PM time scheme) or a military time.
        /// </summary>
        public static double ParseReminderTime(this string reminderTime)
        {
            var colLocation = reminderTime.IndexOf(':');
            if (colLocation < 0)
            {
                return 0;
            }

            var hours = Convert.ToDouble(reminderTime.Substring(0, colLocation));
            var minutes = Convert.ToInt32(reminderTime.Substring(colLocation + 1));

            //there should be no need to handle seconds
            switch (minutes)
            {
                case 15:
                    hours += 0.25;
                    break;
                case 30:
                    hours += 0.5;
                    break;
                case 45:
                    hours += 0.75;
                    break;
            }

            if (hours < 1)
            {
                hours += 24;
            }

            return hours;
        }

        public static IReadOnlyCollection<T> ParseEnumList<T>(this IEnumerable<string> stringArray)
        {
            return stringArray
                .Select(d => (T)Enum.Parse(typeof(T), d))
                .Where(d => Enum.IsDefined(typeof(T), d))
                .ToList();
        }
    }
}
