/*
 * Splits an integer clock value into hour and minute by reading its digits as HHMM.
 */
using System;

namespace RenneDex.Extensions
{
    public static class IntExtensions
    {
        public static (int hour, int minute) ParseReminderTime(this int reminderTime)
        {
            // Pads the number to four digits, so 930 becomes "0930", which gives hour 9 and minute
            // 30; values outside 0 to 9999 do not fit this split.
            var temp = reminderTime.ToString("0000");
            
            var hour = Convert.ToInt32(temp.Substring(0, 2));
            var minute = Convert.ToInt32(temp.Substring(2, 2));

            return (hour, minute);
        }
    }
}
