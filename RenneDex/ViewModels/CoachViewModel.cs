/*
 * Binds a coach screen's Next command to a coach state machine, so each run of the command fires
 * the NextState event on the machine's sub-machine states. The machine is stored only when a
 * non-null one is passed in, and disposal does nothing beyond suppressing finalization.
 */
using System;
using System.Windows.Input;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
    public class CoachViewModel : ViewModel, IDisposable
    {
        private readonly CoachStateMachine coachStateMachine;

        #region Commands
        /// <summary>
        /// The expression body builds a new Command on every read, so each binding that reads this
        /// property gets its own instance.
        /// </summary>
        public ICommand OnNextCommand
            => new Command(async () =>
            {
                await coachStateMachine.SubMachineStates.Fire(
                    NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            });
        #endregion

        public CoachViewModel(CoachStateMachine stateMachine, BranelinCloudAPI branelinCloudApi)
            : base(branelinCloudApi)
        {
            if (stateMachine != null)
            {
                coachStateMachine = stateMachine;
            }
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
