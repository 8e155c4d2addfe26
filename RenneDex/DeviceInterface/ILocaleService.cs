/*
 * Reports the device locale, and whether it uses 12-hour time and month-first dates.
 */
namespace RenneDex.DeviceInterface
{
    public interface ILocaleService
    {
        string GetLocale();
        bool Is12HourFormat();
        bool IsMonthFirstDateFormat();
    }
}
