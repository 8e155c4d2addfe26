/*
 * Hands a chosen time back to whoever opened this popup. When OK runs, it raises
 * OnTimeAcceptedEvent with TimeSelectView's selected time and then pops the top popup. IsExecuting
 * blocks re-entry and refreshes the command's CanExecute, so the button stays disabled while the
 * pop is awaited. TimeSelectView must be assigned before OK runs.
 */
using RenneDex.Controls;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Onboarding
{
    public class Day1SetReminderViewModel : ViewModel
    {
        public BranelinTimeSelectView TimeSelectView { get; set; }

        public event EventHandler<DateTime> OnTimeAcceptedEvent;

        private ICommand _okCommand = null;
        private bool _isExecuting = false;

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new Command(OkTask, () => !IsExecuting);
                }
                return _okCommand;
            }
        }

        private bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;

                (OkCommand as Command)?.ChangeCanExecute();
            }
        }

        public Day1SetReminderViewModel(BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            _okCommand = new Command(OkTask, () => !IsExecuting);
        }

        private async void OkTask()
        {
            if (IsExecuting)
                return;

            IsExecuting = true;
            try
            {
                // Subscribers run synchronously before the popup is closed, so they still see the
                // popup on the stack.
                OnTimeAcceptedEvent?.Invoke(this, TimeSelectView.SelectedTime);

                await PopupNavigation.Instance.PopAsync();
            }
            finally
            {
                // Runs even if PopAsync throws, so the OK button is enabled again.
                IsExecuting = false;
            }
        }
    }
}
