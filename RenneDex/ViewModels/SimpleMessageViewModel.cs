using System;
using System.Windows.Input;
using RenneDex.BranelinShared;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels
{
    /// <summary>Denotes the ViewModel for the SimpleMessageView</summary>
    public class SimpleMessageViewModel : ViewModel
    {
        string _displayText;
        ICommand _nextCommand;
        bool _isNextExecuting;

        #region Properties
        /// <summary>
        /// The SubMachineState val, contains what the next state should be;
        /// Each ViewModel should have one of these props and we store it there
        /// because when the VM gets destroyed, we want to get the right state
        /// </summary>
        public Appccelerate.StateMachine.IAsyncStateMachine<IComparable, IComparable> SubMachineStates;

        /// <summary>Gets or sets the display text of the screen</summary>
        public string DisplayText { get => _displayText; set => Set(ref _displayText, value); }

        /// <summary>
        /// Gets the Text of the next button
        /// </summary>
        public string NextButtonText => AppResources.SimpleMessage_Next;

        /// <summary>
        /// The Command associated with the next button
        /// </summary>
        public ICommand NextCommand =>
            _nextCommand ??= new AsyncCommand(
                async () =>
                {
                    IsNextExecuting = true;
                    if (this.SubMachineStates != null)
                    {
                        await this.SubMachineStates.Fire(StateEvent.NextState);
                    }

                    IsNextExecuting = false;
                });

        /// <summary>
        /// Gets or sets a value indicating whether the Next Command is Executing
        /// </summary>
        public bool IsNextExecuting
        {
            get => _isNextExecuting;
            set
            {
                _isNextExecuting = value;
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }
        #endregion
    }
}
