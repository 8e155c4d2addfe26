/*
 * Xamarin.Forms page that binds itself to the given language-settings view model and asks it for
 * the user's culture code whenever the page appears.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels.Menu;


namespace RenneDex.Views.Menu
{
	////////////////////////////////////
	[XamlCompilation(XamlCompilationOptions.Compile)]
	////////////////////////////////////
	public partial class LanguageSettingsView : ContentPage
	{
		//----------------------------------------------------
		public readonly LanguageSettingsViewModel ViewModel = null;
		//----------------------------------------------------

		//------------------------------------------------------------------------------
		public LanguageSettingsView(LanguageSettingsViewModel vm)
		{
			InitializeComponent();

			// The same instance is the XAML binding target and the field OnAppearing calls, so
			// bindings see what GetUserCultureCode loads.
			BindingContext = ViewModel = vm;
		}
		//------------------------------------------------------------------------------

		//----------------------------------
		protected async override void OnAppearing ()
		{
			base.OnAppearing ();

			// Runs on every appearance, so returning to the page reloads the culture code.
			await ViewModel.GetUserCultureCode ();
		}
	}
}
