/*
 * Builds the activities tab, resolves its view model from Autofac, binds it to the content, then
 * queues the view model's Init on the main thread.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.TabbedContent;

namespace RenneDex.Views.TabbedContent {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CourseHubActivitiesView: global::Xamarin.Forms.ContentView {
		
		private CourseHubActivitiesViewModel ViewModel {
			get;
		}
		
		public CourseHubActivitiesView () 
		{
			InitializeComponent ();
			// Content exists only after InitializeComponent, so the XAML bindings get their source
			// here.
			Content.BindingContext =  ViewModel = AutoFacResolver.Resolve<CourseHubActivitiesViewModel>();
			
			Device.BeginInvokeOnMainThread(() =>
			{
				ViewModel.Init();
			});
		}
	}
}
