using RenneDex.DeviceInterface;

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
