/*
 * Builds the page around a given view model, draws a gauge SVG into its control, then posts the
 * model's Init to the main thread.
 */
using RenneDex.ViewModels.Onboarding;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using RenneDex.Services;

namespace RenneDex.Views.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PracticeFeedbackView : ContentPage
	{
		public PracticeFeedbackViewModel ViewModel { get; }

		public PracticeFeedbackView (PracticeFeedbackViewModel viewModel)
		{
			InitializeComponent ();

			BindingContext = ViewModel = viewModel;

			// A failed gauge load is swallowed, so the page still opens without the image.
			try
			{
				SVGServices.LoadImageFromFile(GaugeSvgControl, "RenneDex.Graphics.Gauge.svg", Color.Black);
			}
            catch{}

            // Init is posted to the main thread rather than called directly here.
            Device.BeginInvokeOnMainThread(viewModel.Init);
		}
	}
}
