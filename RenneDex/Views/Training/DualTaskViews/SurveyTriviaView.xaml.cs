namespace RenneDex.Views.Training.DualTaskViews
{
  using RenneDex.ViewModels.Training;
  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;

  /// <summary>
  /// Defines the <see cref="SurveyTriviaView" />.
  /// </summary>
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SurveyTriviaView : ContentPage
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SurveyTriviaView"/> class.
    /// </summary>
    /// <param name="vm">The vm<see cref="SurveyTriviaViewModel"/>.</param>
    public SurveyTriviaView(SurveyTriviaViewModel vm)
    {
      this.InitializeComponent();

      if (vm != null)
      {
        vm.ExerciseTimer = this.ExerciseTimer;
        vm.QuestionDisplay = this.QuestionLabelLayout;

        this.BindingContext = vm;
      }
    }
  }
}
