/*
 * Code-behind for a Xamarin.Forms page that receives its view model through the constructor and
 * uses it as the binding context.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizCompleteView : ContentPage
    {
        public QuizCompleteViewModel ViewModel { get; }

        public QuizCompleteView(QuizCompleteViewModel viewModel)
        {
            // The binding context is set before InitializeComponent, so bindings on the XAML
            // elements resolve against this view model as they are created.
            this.BindingContext = ViewModel = viewModel;
            InitializeComponent();
        }
    }
}
