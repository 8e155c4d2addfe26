/*
 * Exposes a Done command that fires NextState on the injected state machine's sub-machine, so a
 * bound view can move the flow on without touching the machine directly.
 */
using System;
using RenneDex.BranelinShared;
using RenneDex.StateMachine;
using RenneDex.ViewModels;
using static RenneDex.BranelinShared.NTAStateEnums;
using Xamarin.Forms;
using System.Windows.Input;

namespace RenneDex.ViewModels.IntroToBranelinViewModels
{
    public class IntroToBranelinCongratsViewModel : ViewModel, IDisposable
    {
        private readonly IntroToBranelinStateMachine _introToBranelinStateMachine;

        public ICommand Done { get; }

        public IntroToBranelinCongratsViewModel(IntroToBranelinStateMachine introToBranelinStateMachine)
        {
            _introToBranelinStateMachine = introToBranelinStateMachine;            

            Done = new Command(
                execute: () =>
                {
                    // Firing the event leaves the resulting transition to whatever the sub-machine
                    // has configured for NextState.
                    _introToBranelinStateMachine.SubMachineStates.Fire(StateEvent.NextState);
                },
                canExecute: () =>
                {
                    // Always returns true, so the Done command is never disabled.
                    return true;
                });
        }

        public void Dispose()
        {
        }
    }
}
