/*
 * Builds the XAML layout, then makes the given screen model the binding context so the Next
 * button's NextCommand binding resolves.
 */
using RenneDex.ViewModels.Feedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Feedback
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ThanksFeedbackView : ContentPage
    {
        private readonly ThanksFeedbackViewModel viewModel;
        public ThanksFeedbackView(ThanksFeedbackViewModel vm)
        {
            InitializeComponent();
            // With a null model, no binding context is set and the Next button gets no command.
            if (vm != null)
            {
                viewModel = vm;
                BindingContext = viewModel;
            }
        }
    }
}
