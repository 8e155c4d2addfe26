/*
 * Resolves the tab's view model, binds it to the XAML content, gives it the calendar control, then
 * queues its asynchronous initialization on the main thread.
 */
using RenneDex.ViewModels.TabbedContent;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.TabbedContent
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BladderTrainingTabView : ContentView
	{
		readonly BladderTrainingTabViewModel _viewModel;

		public BladderTrainingTabView()
		{
			InitializeComponent();
			Content.BindingContext = _viewModel = AutoFacResolver.Resolve<BladderTrainingTabViewModel>();
			_viewModel.Calendar = Calendar;
			
			// The constructor returns before Init finishes, because Init is queued here and not
			// awaited.
			Device.BeginInvokeOnMainThread(async () => await _viewModel.Init());
		}
	}
}
