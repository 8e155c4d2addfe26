/*
 * The countdown setting: how many seconds (1 to 7) count down before each exercise. The app
 * seeds the view model with the stored value (Init) and sets title and back button; Done saves.
 */
using RenneDex.ViewModels.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerSettingsView : ContentPage
    {
        public TimerSettingsView(TimerSettingsViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }
    }
}
