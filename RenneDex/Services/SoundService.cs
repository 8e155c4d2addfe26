/*
 * Plays sounds through the platform's IDeviceSound implementation obtained from DependencyService.
 * Game sounds are first mapped from the GameSounds enum to a file name and then go through the
 * same PlaySound path as direct file requests. On Android each play or stop call gets a fresh
 * player instance, while other platforms use the instance DependencyService keeps.
 */
using System;
using RenneDex.DeviceInterface;
using Xamarin.Forms;

namespace RenneDex.Services
{
    public class SoundService : ISoundService
    {
        private IDeviceSound GetPlayerInstance()
        {
            // On Android, DependencyFetchTarget.NewInstance creates a new player on every call.
            // Elsewhere, the default fetch returns the shared instance.
            return Device.RuntimePlatform == "Android" ? DependencyService.Get<IDeviceSound>(DependencyFetchTarget.NewInstance) : DependencyService.Get<IDeviceSound>();
        }

        public void PlayGameSound(GameSounds sound)
        {
            var soundFileName = GetGameSoundFilename(sound);
            PlaySound(soundFileName);
        }

        public void PlaySound(string filename, EventHandler donePlaying = null)
        {
            var player = GetPlayerInstance();

            player.PlaySound(filename);
        }

        public void StopSound()
        {
            var player = GetPlayerInstance();

            player.StopSound();
        }

        private string GetGameSoundFilename(GameSounds sound)
        {
            // Any enum value without a case returns an empty string, which is still passed on to
            // PlaySound.
            var result = string.Empty;
            switch (sound)
            {
                case GameSounds.Correct:
                    result = "QZ_correct.mp4";
                    break;
                // Some sounds share a file: Wrong and Pop both play the wrong-answer clip, and
                // Ping and Address below both use ping.mp4.
                case GameSounds.Wrong:
                case GameSounds.Pop:
                    result = "Wrong_Answer.mp3";
                    break;
                case GameSounds.Ping:
                case GameSounds.Address:
                    result = "ping.mp4";
                    break;
                case GameSounds.Tick:
                    result = "tick.m4a";
                    break;
                case GameSounds.SingleTick:
                    result = "single_tick.m4a";
                    break;
                case GameSounds.Ding:
                    result = "Ding.mp3";
                    break;
                case GameSounds.Simon1:
                    result = "simonSound1.mp3";
                    break;
                case GameSounds.Simon2:
                    result = "simonSound2.mp3";
                    break;
                case GameSounds.Simon3:
                    result = "simonSound3.mp3";
                    break;
                case GameSounds.Simon4:
                    result = "simonSound4.mp3";
                    break;
                case GameSounds.Stop:
                    result = "stop_sound.m4a";
                    break;
                case GameSounds.CardFlip:
                    result = "Card-flip.mp3";
                    break;
            }
            return result;
        }
    }
}
