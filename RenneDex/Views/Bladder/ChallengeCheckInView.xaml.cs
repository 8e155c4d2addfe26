/*
 * Page code-behind that makes the given view model the binding context and hands it a callback, so
 * the view model decides when the app enables or disables the back button for this page.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels.Bladder;

namespace RenneDex.Views.Bladder
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class ChallengeCheckInView : ContentPage
  {
    public ChallengeCheckInViewModel ViewModel { get; }

    readonly App _app;

    public ChallengeCheckInView (ChallengeCheckInViewModel viewModel, App app)
    {
      _app = app;

      InitializeComponent ();

      BindingContext = ViewModel = viewModel;

      // Until this delegate is assigned, the view model has no way to toggle the back button.
      ViewModel.UpdateBackVisibility = UpdateBackVisibility;
    }

    void UpdateBackVisibility (bool isVisible)
    {
      if (isVisible)
      {
        // Enabling passes the view model as well as the page; disabling passes only the page.
        _app.EnableBackButton (this, ViewModel);
      }
      else
      {
        _app.DisableBackButton (this);
      }
    }
  }
}
