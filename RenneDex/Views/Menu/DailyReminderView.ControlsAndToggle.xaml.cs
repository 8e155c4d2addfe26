using RenneDex.Controls;
using RenneDex.ViewModels.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyReminderView : ContentPage
    {
        // The controls the hand-written InitializeComponent builds (DailyReminderView.xaml is not built).
        private Label RemindersOnOffLabel;
        private Switch Toggle;
        private FlexLayout ReminderLabelFlexLayout;
        private TimePicker TimePicker;
        private CheckBox EveryDay, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday;
        private StackLayout RemindersStack;
        private SVGControl InfoIcon;
        private Button CancelButton, SaveButton;

        public DailyReminderViewModel ViewModel { get; }

        public DailyReminderView(DailyReminderViewModel vm)
        {
            InitializeComponent ();
            BindingContext = ViewModel = vm;
        }

        // The view model's Enabled setter does the work; a toggle it set itself only clears its flag.
        private void Toggle_OnToggled(object sender, ToggledEventArgs e)
        {
            ViewModel.ToggleSetProgramatically = false;
        }
    }
}
