/*
 * Shows a Xamarin.Forms page built from its compiled XAML, whose bindings read from a view model
 * the caller passes in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenneDex.ViewModels.Bladder;
using RenneDex.Strings;
using RenneDex.Controls;

namespace RenneDex.Views.Bladder {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckInPrimerView : ContentPage {
        public CheckInPrimerView(CheckInPrimerViewModel viewModel){
            InitializeComponent ();
            // Bindings declared in the XAML resolve against this view model unless they name
            // another source.
            BindingContext = viewModel;
        }
    }
}
