/*
 * Platform hook that closes the app.
 */
namespace RenneDex.DeviceInterface
{
    public interface IQuitService
    {
        void QuitApp();
    }
}
