/*
 * Backs a modal with a title, a scroll view and an OK command that raises OnOkTapped; the command
 * disables itself while handlers run.
 */
using System;
using System.Windows.Input;
using RenneDex.Controls;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
    public class ModalViewModel : ViewModel
    {
        string _titleText;
        bool _okIsExecuting;

        public EventHandler OnOkTapped;

        public string TitleText
        {
            get => _titleText;
            set => Set(ref _titleText, value);
        }

        Command _okCommand;

        /// <summary>
        /// Built lazily once and cached; CanExecute reads the busy flag.
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new Command(ExecuteOkCommand, () =>
        {
            return !_okIsExecuting;
        }));

        void ExecuteOkCommand()
        {
            _okIsExecuting = true;
            (OkCommand as Command)?.ChangeCanExecute();
            // Handlers get null sender and arguments and run synchronously.
            OnOkTapped?.Invoke(null, null);
            _okIsExecuting = false;
            (OkCommand as Command)?.ChangeCanExecute();
        }
        
        public BranelinScrollView ModalScrollView { get; set; }
    }
}
