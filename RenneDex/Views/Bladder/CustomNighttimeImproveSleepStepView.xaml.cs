/*
 * Builds the habit-selection step page from its view model: it loads the compiled XAML layout,
 * then binds that layout to the same view model.
 */
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNighttimeImproveSleepStepView : BaseStepView
    {
        public CustomNighttimeImproveSleepStepView(CustomNighttimeImproveSleepStepViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            // The XAML bindings, such as CheckOptions and ContinueCommand, resolve against this
            // view model.
            BindingContext = viewModel;
        }
    }
}
