// Platform services RenneDex fetches through DependencyService whose implementations live in RenneDex and RenneDex.AppTracking.
[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Services.SoundService))]
[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.AppTracking.AppCenter.DebugService))]
