/*
 * Platform abstraction for playing a named sound and stopping playback.
 */
namespace RenneDex.DeviceInterface
{
    public interface IDeviceSound
    {
        void PlaySound(string sound);
        void StopSound();
    }
}
