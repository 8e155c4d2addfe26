/*
 * Xamarin.Forms page whose XAML binds to the view model passed to its constructor.
 */
using RenneDex.ViewModels.Feedback;

using Xamarin.Forms;

namespace RenneDex.Views.Feedback
{
    public partial class GotItFeedbackView : ContentPage
    {
        public GotItFeedbackViewModel ViewModel { get; }

        public GotItFeedbackView(GotItFeedbackViewModel viewModel)
        {
            InitializeComponent();

            // One instance serves both as the typed property and as the context for XAML bindings.
            BindingContext = ViewModel = viewModel;
        }
    }
}
