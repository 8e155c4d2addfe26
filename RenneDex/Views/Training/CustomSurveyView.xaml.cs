/*
 * Backs the survey page: the constructor only loads the compiled XAML layout, whose bindings
 * supply every shown value.
 */
namespace RenneDex.Views.Training {
    /// <summary>
    /// Class Views.Training.CustomSurveyView.
    /// </summary>
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CustomSurveyView : Xamarin.Forms.ContentPage {
        
        public CustomSurveyView() {
            // Builds the named controls; the compiled bindings then expect a CustomSurveyViewModel
            // as binding context.
            InitializeComponent();
        }
    }
}
