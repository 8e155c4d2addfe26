/*
 * Code-behind that binds the view to its view model and gives the model a slide animation callback
 * and the question scroll view. The animation either slides the main grid out or brings it in from
 * the opposite side.
 */
using System;
using System.Threading.Tasks;
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PDEFView
  {
    private readonly PDEFViewModel viewModel;

    public PDEFView(PDEFViewModel vm)
    {
      InitializeComponent();

      if (vm != null)
      {
        viewModel = vm;
        viewModel.SlideAsync = SlideViewInOrOut;

        // Set the Content Scroll View Control so we can adjust the ScrollViewer
        viewModel.QuestionScrollView = QuestionScrollView;

        BindingContext = viewModel;
      }
    }

    private async Task SlideViewInOrOut(bool fadeOut, bool rightToLeft)
    {
      // With rightToLeft the direction is -1, so sliding out moves the grid to x = -500 and
      // sliding in starts it from x = +500.
      int direction = rightToLeft ? -1 : 1;
      if (fadeOut)
      {
        await MainGrid.TranslateTo(500 * direction, 0, 250, Easing.Linear).ConfigureAwait(true);
      }
      else
      {
        // The grid is hidden first so its instant jump to the far side is not seen.
        await MainGrid.FadeTo(0, 0).ConfigureAwait(true);

        await MainGrid.TranslateTo(500 * (direction * -1), 0, 0, Easing.Linear).ConfigureAwait(true);

        await MainGrid.FadeTo(100, 0).ConfigureAwait(true);
        await MainGrid.TranslateTo(0, 0, 250, Easing.Linear).ConfigureAwait(true);
      }
    }

    async void WhyWeAsk_OnTapped(object sender, EventArgs e) => await viewModel.OnWhyWeAskTapped();
  }
}
