/*
 * Builds the compiled XAML page and binds it to the view model passed in.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HowItWorksView : ContentPage
{
    public HowItWorksView(HowItWorksViewModel viewModel)
    {
        InitializeComponent();

        // Both the markup's bindings and the ViewModel property use this same instance.
        BindingContext = ViewModel = viewModel;
    }

    public HowItWorksViewModel ViewModel { get; }
}
