/*
 * Page that binds to the supplied view model and turns its submit flag on only while the feedback
 * text holds non-whitespace characters.
 */
using RenneDex.Controls;
using RenneDex.ViewModels.Feedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Feedback
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ImprovementsView : ContentPage
  {
    private readonly ImprovementsViewModel viewModel;

    public ImprovementsView(ImprovementsViewModel vm)
    {
      InitializeComponent();

      if (vm != null)
      {
        viewModel = vm;

        BindingContext = viewModel;
      }
    }

    /// <summary>
    /// Runs on every text edit, so text of only spaces such as "   " sets SubmitEnabled to false.
    /// </summary>
    public void OnFeedbackChanged(object sender, TextChangedEventArgs e) =>
        viewModel.SubmitEnabled = !string.IsNullOrWhiteSpace(e.NewTextValue);
  }
}
