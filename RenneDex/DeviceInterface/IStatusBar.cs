/*
 * Platform access to the status bar's height and to its background color, whose parameter defaults
 * to null when omitted.
 */
using Xamarin.Forms;
using RenneDex.ViewModels;

namespace RenneDex.DeviceInterface
{
    public interface IStatusBar
    {
        int GetHeight();
        void SetBackgroundColor(Color? bgColor = default(Color?));
    }
}
