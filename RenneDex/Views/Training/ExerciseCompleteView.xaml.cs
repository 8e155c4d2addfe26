/*
 * Displays a compiled XAML page that binds to whichever view model its constructor receives.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExerciseCompleteView : ContentPage
    {
        readonly ExerciseCompleteViewModel _viewModel;

        public ExerciseCompleteView(ExerciseCompleteViewModel viewModel)
        {
            InitializeComponent();
            // The view model is stored in the field and set as the page's binding context.
            BindingContext = _viewModel = viewModel;
        }
    }
}
