/*
 * Plays sound files from the app's Sounds asset folder through one reused MediaPlayer, set up as
 * game sonification at full volume. Each PlaySound stops and resets the player before loading, so
 * a new sound cuts off the current one. When playback finishes, the player is reset. Errors are
 * swallowed without notice.
 */
using Android.App;
using Android.Media;
using RenneDex.DeviceInterface;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Droid.SoundPlayer))]

namespace RenneDex.Droid
{
    public class SoundPlayer : IDeviceSound
    {
        readonly MediaPlayer player;

        public SoundPlayer()
        {
            player = new MediaPlayer();
            var aab = new AudioAttributes.Builder();

            aab.SetUsage(AudioUsageKind.Game);
            aab.SetContentType(AudioContentType.Sonification);

            var aa = aab.Build();

            player.SetAudioAttributes(aa);

            player.SetVolume(1, 1);

            // Unload sounds when done
            player.Completion += PlayerDonePlaying;
        }


        public void PlaySound(string soundFileName)
        {
            try
            {
                if(player.IsPlaying) player.Stop();

                // Reset puts the MediaPlayer back to its idle state, which SetDataSource needs.
                player.Reset(); 

                string assetFolder = "Sounds";
                var fileName = Path.Combine(assetFolder, soundFileName);
                // If Assets is null, the method returns without playing. A missing file makes
                // OpenFd throw, and the catch below swallows it.
                using var afd = Application.Context.Assets?.OpenFd(fileName);
                if (afd == null) return;

                // The descriptor may cover more than this asset, so the offset and length limit
                // playback to the sound itself.
                player.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                // Prepare is synchronous and blocks until the file is ready to play.
                player.Prepare();
                player.Start();
            }
            #pragma warning disable CA1031
            catch(Exception)
            #pragma warning restore CA1031
            {
            }
        }

        private void PlayerDonePlaying(object sender, EventArgs args)
        {
            var player = sender as MediaPlayer;
            // Resetting after playback frees the loaded data; the next PlaySound loads its file
            // again.
            player?.Reset();
        }

        public void StopSound()
        {
            try
            {
                // The property pattern also rules out a null player.
                if (player is { IsPlaying: true })
                {
                    player?.Stop();
                }
            }
            #pragma warning disable CA1031
            catch (Exception)
            #pragma warning restore CA1031
            {
            }
        }
    }
}
