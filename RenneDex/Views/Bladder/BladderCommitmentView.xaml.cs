/*
 * Xamarin.Forms page that binds to the view model passed to its constructor and asks it to load
 * the user's bladder commitment whenever the page appears.
 */
using System;
using RenneDex.ViewModels.Bladder;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class BladderCommitmentView : ContentPage
  {
    public BladderCommitmentViewModel ViewModel { get; }

    public BladderCommitmentView(BladderCommitmentViewModel viewModel)
    {
      InitializeComponent();

      BindingContext = ViewModel = viewModel;
    }

    protected async override void OnAppearing()
    {
      base.OnAppearing();

      // This runs on every appearance, so returning to the page reloads the data.
      await ViewModel.GetUserBladderCommitment();
    }
  }
}
