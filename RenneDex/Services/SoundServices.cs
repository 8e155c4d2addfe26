/*
 * Plays the app's named sound clips through a platform ISoundService, fetched from Xamarin.Forms
 * DependencyService on every call. Each public method maps to one file name, and the Simon helpers
 * pick one of four tones by button index.
 */
using System;
using RenneDex.DeviceInterface;

using Xamarin.Forms;

namespace RenneDex.Services
{
  public static class SoundServices
  {
    private static ISoundService GetPlayerInstance()
    {
      switch (Device.RuntimePlatform)
      {
        // On Android each call gets a new player instance; other platforms reuse the single
        // registered instance.
        case Device.Android:
          return DependencyService.Get<ISoundService>(DependencyFetchTarget.NewInstance);
        default:
          return DependencyService.Get<ISoundService>();
      }
    }

    public static void PlayQuizCorrect()
    {
      GetPlayerInstance().PlaySound("QZ_correct.mp4");
    }

    public static void PlayQuizWrong(bool returnImmediately = false)
    {
      GetPlayerInstance().PlaySound("Wrong_Answer.mp3");

      if (!returnImmediately)
      {
        // Unless returnImmediately is true, the calling thread blocks for one second after the
        // sound starts; on the UI thread this freezes the screen for that second.
        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
      }
    }

    public static void PlayQuizNextQuestion()
    {
      GetPlayerInstance().PlaySound("ping.mp4");
    }

    public static void PlayCheckinWelcome()
    {
      GetPlayerInstance().PlaySound("BranelinMoment.mp3");
    }

    public static void PlayWelcome2Branelin()
    {
      GetPlayerInstance().PlaySound("welcome.mp4");
    }

    public static void PlayTandemIntro()
    {
      GetPlayerInstance().PlaySound("ME_002_X_voiceover.m4a");
    }

    public static void StopTandemIntro()
    {
      GetPlayerInstance().StopSound();
    }

    public static void PlayTick()
    {
      GetPlayerInstance().PlaySound("tick.m4a");
    }

    public static void PlaySingleTick()
    {
      GetPlayerInstance().PlaySound("single_tick.m4a");
    }

    public static void StopTick()
    {
      GetPlayerInstance().StopSound();
    }

    public static void PlayDing()
    {
      GetPlayerInstance().PlaySound("Ding.mp3");
    }
    
    public static void PlaySimon(int button)
    {
      // Indices 0 to 3 map to tones 1 to 4; any other value plays nothing.
      switch (button)
      {
        case 0:
          PlaySimon1();
          break;
        case 1:
          PlaySimon2();
          break;
        case 2:
          PlaySimon3();
          break;
        case 3:
          PlaySimon4();
          break;

        default:
          break;
      }
    }

    public static void PlaySimon1()
    {
      GetPlayerInstance().PlaySound("simonSound1.mp3");
    }

    public static void PlaySimon2()
    {
      GetPlayerInstance().PlaySound("simonSound2.mp3");
    }

    public static void PlaySimon3()
    {
      GetPlayerInstance().PlaySound("simonSound3.mp3");
    }

    public static void PlaySimon4()
    {
      GetPlayerInstance().PlaySound("simonSound4.mp3");
    }

    public static void PlaySimonWrong()
    {
      GetPlayerInstance().PlaySound("simonWrong.mp3");
    }

    public static void PlayStopSound()
    {
      GetPlayerInstance().PlaySound("stop_sound.m4a");
    }

    public static void PlayCardFlip()
    {
      GetPlayerInstance().PlaySound("Card-flip.mp3");
    }
  }
}
