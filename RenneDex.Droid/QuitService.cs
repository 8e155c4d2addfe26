/*
 * Ends the app by finishing MainActivity and removing its task from recents.
 */
using RenneDex.DeviceInterface;

[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Droid.QuitService))]

namespace RenneDex.Droid
{
    public class QuitService : IQuitService
    {
        public void QuitApp()
        {
            MainActivity.ActivityContext.FinishAndRemoveTask();
        }
    }
}
