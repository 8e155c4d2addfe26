/*
 * Code-behind for an onboarding page that makes the supplied view model its binding context, gives
 * it two named XAML elements, and starts its initialization each time the page appears.
 */
using RenneDex.ViewModels.Onboarding.HowItWorks;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HowItWorksView
    {
        public readonly HowItWorksViewModel ViewModel;

        public HowItWorksView(HowItWorksViewModel vm)
        {
            InitializeComponent();

            BindingContext = ViewModel = vm;
            // These named elements exist only after InitializeComponent has run, so it must come
            // first.
            ViewModel.SvgControl = SvgControl;
            ViewModel.StepsInfo = StepsInfo;
        }

        protected override async void OnAppearing()
        {
            // Initialization starts from the Undefined phase and finishes before the base handler
            // runs.
            await ViewModel.InitAsync(HowItWorksViewModel.ViewPhase.Undefined);
            base.OnAppearing();
        }
    }
}
