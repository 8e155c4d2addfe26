/*
 * Shows exercise feedback, binding the given view model and forwarding list item taps to its
 * handler.
 */
using RenneDex.ViewModels.SessionFeedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExerciseFeedbackView : ContentPage
    {
        public ExerciseFeedbackView(ExerciseFeedbackViewModel vm)
        {
            InitializeComponent();
            // A null view model leaves the page unbound and item taps unhandled.
            if (vm != null)
            {
                BindingContext = vm;

                // Needs InitializeComponent first, which creates this named list.
                ExerciseFeedbackSelectionList.ListView.ItemTapped += vm.OnItemTapped;
            }
        }
    }
}
