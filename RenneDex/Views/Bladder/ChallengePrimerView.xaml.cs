/*
 * Hosts a page whose XAML bindings resolve against the view model supplied by its creator.
 */
using RenneDex.Strings;
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengePrimerView : ContentPage
    {
        public ChallengePrimerViewModel ViewModel { get; }

        public ChallengePrimerView(ChallengePrimerViewModel viewModel)
        {
            InitializeComponent();

            // The same instance is exposed through ViewModel so callers can reach the page's bound
            // state.
            BindingContext = ViewModel = viewModel;
        }
    }
}
