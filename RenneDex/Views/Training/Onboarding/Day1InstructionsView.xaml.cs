/*
 * Xamarin.Forms page that binds to an injected view model, passes it the InstructionStepsLayout
 * element defined in XAML, and forwards an Exercise to it through InitializeAsync after
 * construction.
 */
using RenneDex.Models.BranelinAPI;
using RenneDex.Strings;
using RenneDex.ViewModels.Training.Onboarding;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using RenneDex.DataAccess.Models;

namespace RenneDex.Views.Training.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Day1InstructionsView : ContentPage
    {
        private readonly Day1InstructionsViewModel _viewModel;

        public Day1InstructionsView(Day1InstructionsViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
            // Must come after InitializeComponent, which creates InstructionStepsLayout; before
            // that call the field is null.
            viewModel.InstructionsLayout = InstructionStepsLayout;
        }

        public async Task InitializeAsync(Exercise exercise)
        {
            // ConfigureAwait(true) resumes on the captured context, normally the UI thread.
            await _viewModel.InitializeAsync(exercise).ConfigureAwait(true);
        }
    }
}
