// Platform services 001 fetches through DependencyService whose implementations live in 001 and 002.
[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.Services.SoundService))]
[assembly: Xamarin.Forms.Dependency(typeof(RenneDex.AppTracking.AppCenter.DebugService))]
