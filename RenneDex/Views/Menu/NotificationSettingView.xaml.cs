/*
 * Code-behind for a notification settings page that binds its view model, forwards user switch
 * toggles to it, and opens the device notification settings before moving the reminders state
 * machine back a state.
 */
using RenneDex.Controls;
using RenneDex.DeviceInterface;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.ViewModels.Menu;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingView : ContentPage
    {
        public NotificationSettingViewModel ViewModel { get; }
        public NotificationSettingView(NotificationSettingViewModel vm)
        {
            InitializeComponent();
            // The view model serves as both the binding source and the property the handlers use.
            BindingContext = ViewModel = vm;
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            // A code-set toggle is ignored once and the flag is cleared, so only user toggles run
            // the task.
            if (!ViewModel.ToggleSetProgramatically)
            {
                ViewModel.GeneralInfoToggledTask();
            }
            else
            {
                ViewModel.ToggleSetProgramatically = false;
            }
        }

        void GoToSettings(System.Object sender, System.EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<INotificationPermissionService>().NavigateToDeviceNotificationSettings();
            var logicHandler = AutoFacResolver.Resolve<RemindersStateMachine>();
            // This fires after the device settings are opened.
            logicHandler.SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.PreviousState);
        }
    }
}
