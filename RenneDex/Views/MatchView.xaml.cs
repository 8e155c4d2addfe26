/*
 * Builds the match page from compiled XAML, then binds any given view model and hands it the card
 * grid and timer controls.
 */
namespace RenneDex.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatchView : ContentPage {
        
        public MatchView(global::RenneDex.ViewModels.MatchViewModel vm) {
            this.InitializeComponent();
            if ((vm != null)) {
                this.BindingContext = vm;
                // These named controls exist only after InitializeComponent runs; a null view
                // model leaves the page unbound.
                vm.GameGrid = this.MatchCardsGrid;
                vm.TimerView = this.ExerciseTimer;
            }
        }
    }
}
