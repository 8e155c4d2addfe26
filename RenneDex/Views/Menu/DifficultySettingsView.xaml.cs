/*
 * Shows the difficulty choice page, binding it to the given view model and, each time the page
 * appears, marking the option that matches the stored setting as selected.
 */
using RenneDex.DataAccess.Enums;
using RenneDex.ViewModels.Menu;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DifficultySettingsView : ContentPage
    {
        public readonly DifficultySettingsViewModel ViewModel;

        public DifficultySettingsView(DifficultySettingsViewModel vm)
        {
            InitializeComponent();
            // One instance serves both the XAML bindings and OnAppearing, so selection flags set
            // there reach the UI.
            BindingContext = ViewModel = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Any other value leaves both flags untouched.
            switch (ViewModel.GetCurrentSetting())
            {
                case TrainingSetupGameStyle.Easy:
                    ViewModel.EasySelected = true;
                    break;
                case TrainingSetupGameStyle.Challenging:
                    ViewModel.ChallengingSelected = true;
                    break;
            }
        }
    }
}
