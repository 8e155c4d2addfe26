/*
 * Contract for playing a named sound with an optional completion callback, stopping playback, and
 * playing a game sound.
 */
using System;

namespace RenneDex.DeviceInterface
{
    public interface ISoundService
    {
        void PlaySound(string sound, EventHandler donePlaying = null);
        void StopSound();
        void PlayGameSound(RenneDex.Services.GameSounds sound);
    }
}
