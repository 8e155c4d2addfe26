/*
 * Builds the intro page and, given a view model, hands it four named status elements from the page
 * and binds the page to it.
 */
using RenneDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeNewUserIntroView : ContentPage
    {
        public HomeNewUserIntroView(HomeNewUserIntroViewModel vm)
        {
            // Creates the named elements assigned below, so it must run first.
            InitializeComponent();

            // A null view model leaves the page unbound.
            if (vm != null)
            {
                vm.TaskItemTraining = TrainingTaskStatusSvg;
                vm.TaskItemPersonalization = TrainingPersonalizationStatusSvg;
                vm.TaskItemSetReminderTime = SetReminderStatusSvg;
                vm.TaskItemHealthQuestions = HealthQuestionsSvg;
                BindingContext = vm;
            }
        }
    }
}
