/*
 * Plays the video of the view model passed in, stops it when the page goes away, and at media end
 * runs the view model's optional end command, then rewinds.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.GenericViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GenericVideoView : ContentPage
	{
		public readonly GenericVideoViewModel ViewModel;

		public GenericVideoView(GenericVideoViewModel vm)
		{
			InitializeComponent();
			BindingContext = ViewModel = vm;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Only non-iOS platforms get their speed zeroed when autoplay is off.
			if (Device.RuntimePlatform != Device.iOS && !ViewModel.AutoPlayEnabled)
				VideoPlayer.Speed = 0;
		}

		protected override void OnDisappearing()
		{
			VideoPlayer.Stop();
			base.OnDisappearing();
		}

		private void VideoPlayer_OnMediaEnded(object sender, System.EventArgs e)
		{
			if (ViewModel.VideoEndCommand != null && ViewModel.VideoEndCommand.CanExecute(null))
				ViewModel.VideoEndCommand.Execute(null);
			// Rewinding after the command means the next play starts from zero.
			VideoPlayer.Position = System.TimeSpan.Zero;
		}
	}
}
