/*
 * Backs a single-button screen whose OK command fires the next state on the registration
 * sub-machine. The executeOk flag defaults to false, so the command can't run until ExecuteOk is
 * set true from outside. Running the command clears the flag again, which stops repeated taps.
 * Dispose has nothing to release.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.AppTracking;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Registration
{
    public class BranelinSupportViewModel2 : ViewModel, IDisposable
    {
        #region Fields

        private readonly NewRegistrationStateMachine newRegStateMachine;

        private readonly BranelinCloudAPI _cloudApi;
        private readonly IEventService _eventService;

        #endregion
        #region Properties

        /// <summary>
        /// Raises property change and re-queries can-execute. This is the only way the command
        /// becomes available.
        /// </summary>
        public bool ExecuteOk
        {
            get => executeOk;
            set
            {
                Set(ref executeOk, value);
                (OkCommand as AsyncCommand).ChangeCanExecute();
            }
        }
        private bool executeOk;

        public ICommand OkCommand { get; private set; }

        #endregion
        #region Methods

        public BranelinSupportViewModel2(NewRegistrationStateMachine stateMachine,
            BranelinCloudAPI branelinCloudApi,
            IEventService eventService
            )
        {
            _cloudApi = branelinCloudApi;
            _eventService = eventService;

            if (stateMachine != null)
            {
                newRegStateMachine = stateMachine;
            }

            OkCommand = new AsyncCommand(ExecuteOkCommandAsync, () => executeOk, allowsMultipleExecutions: false);
        }

        public async Task ExecuteOkCommandAsync()
        {
            // Clearing the flag before awaiting the transition blocks a second execution. The
            // can-execute query after the await still sees false, so re-enabling needs another
            // ExecuteOk = true.
            executeOk = false;
            (OkCommand as AsyncCommand).ChangeCanExecute();
            await newRegStateMachine.SubMachineStates.Fire(StateEvent.NextState);
            (OkCommand as AsyncCommand).ChangeCanExecute();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// There is no event subscription or other resource to release here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
