/*
 * Page hosting one web view. ShowWeb logs a tracking event with the current user's id and the URL,
 * then sets the URL as the view's source. The navigation handlers show and hide a loading popup.
 */
using System.Collections.Generic;
using RenneDex.AppTracking;
using RenneDex.Services;
using RenneDex.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GenericWebView : ContentPage {

		readonly IEventService _eventService;

		public GenericWebView () {
			_eventService = AutoFacResolver.Resolve<IEventService>();
			InitializeComponent ();
		}

		public void ShowWeb(string site)  {
			// The null-conditional gives a null USERID when no current user is set.
			_eventService.TrackEvent("WebView", new Dictionary<string, string> {{"USERID", DataService.Me?.Id}, {"URL", site}});
			WebView.Source = site;
		}

		void WebView_Navigating(object sender, WebNavigatingEventArgs e) {
			// The popup stays up until the Navigated handler hides it.
			PopupServices.ShowActivityPopup (AppResources.WhatsNew_Loading, false, true);
		}

		void WebView_Navigated(object sender, WebNavigatedEventArgs e) {
			PopupServices.HideActivityPopup ();
		}

	}
}
