/*
 * Shows a web page by URL, logs each request with the current user's id through the debug service,
 * and shows an activity popup during each navigation.
 */
using System.Collections.Generic;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.GenericViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GenericWebView : ContentPage
	{
		private readonly IDataCache _dataCache;
		private readonly IDebugService _debugService;
		private readonly IPopupService _popupService;

		public GenericWebView(IDataCache dataCache, IDebugService debugService, IPopupService popupService)
		{
			_dataCache = dataCache;
			_debugService = debugService;
			_popupService = popupService;

			InitializeComponent();
		}

		public void ShowWeb(string site)
		{
			// When Me is null, USERID is logged as null instead of throwing.
			_debugService.TrackEvent("WebView", new Dictionary<string, string>
			{
				{ "USERID", _dataCache.Me?.Id },
				{ "URL", site }
			});

			WebView.Source = site;
		}

		private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
		{
			// Runs for links followed inside the page as well; WebView_Navigated hides the popup
			// again.
			_popupService.ShowActivityPopup(false, false);
		}

		private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
		{
			_popupService.HideActivityPopup();
		}
	}
}
