/*
 * Page code-behind that binds the injected view model and calls ForceUpdate with zero on
 * BranelinScrollView each time the page appears.
 */
using RenneDex.Strings;
using RenneDex.ViewModels.Onboarding;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Training.Onboarding;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Day1CompleteView
{
    private readonly Day1CompleteViewModel _viewModel;

    public Day1CompleteView(Day1CompleteViewModel vm)
    {
        InitializeComponent();
        // The same instance serves as the XAML binding source and stays in a field.
        BindingContext = _viewModel = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not just the first.
        BranelinScrollView.ForceUpdate(0d);
    }
}
