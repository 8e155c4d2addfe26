/*
 * Drives the app's screen flow through asynchronous state machines. SubMachineStates is started,
 * fed its opening events and stopped through the Xamarin device, which runs the work on the main
 * thread. Forward and back moves instead fire on the Branelin of the container-resolved
 * BranelinStateMachine. UpdateStateMachine and RevertStateMachine swap that Branelin for a custom or
 * a fresh default machine and replay the same opening sequence. Dispose removes the exception hook
 * and releases the default machine that RevertStateMachine created.
 */
using System;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using Appccelerate.StateMachine.AsyncMachine.Events;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

#nullable disable

namespace RenneDex.StateMachine
{
    public class BaseStateMachine : IStateMachine, IDisposable
    {
        #region Properties

        /// <summary>
        /// RenneDex.Services.IXamarinFormsDevice
        /// </summary>
        private readonly RenneDex.Services.IXamarinFormsDevice xamarin;

        /// <summary>
        /// Set only by RevertStateMachine, so it stays null until the first revert; Dispose
        /// releases it through a null check.
        /// </summary>
        private BranelinStateMachine originalStateMachine;

        /// <summary>
        /// Event to fire to get the state back to where it was since the sub-machine is super imposed on the main machine.
        /// </summary>
        /// <value>IComparible (event from super-machine) to fire to return to node</value>
        public IComparable EventToPreviousState { get; set; }

        /// <summary>
        /// Sub-Machine that lies on top of the super-machine allowing it to switch to and from a state where this would be desired
        /// </summary>
        /// <value>BaseStateMachine</value>
        public BaseStateMachine SubMachine { get; set; }

        /// <summary>
        /// state machine to run on the sub-machine
        /// </summary>
        /// <value>IAsyncStateMachine with IComparable (State) and IComparable (Event)</value>
        public IAsyncStateMachine<IComparable, IComparable> SubMachineStates { get; set; }

        /// <summary>
        /// Custom Sub-State Machine that is to be super-imposed on the main-state machine.
        /// </summary>
        /// <value>RenneDex.StateMachine.CustomStateMachine</value>
        public CustomStateMachine CustomStateMachine { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="iXamarin"></param>
        public BaseStateMachine(IXamarinFormsDevice iXamarin)
        {
            // Every main-thread dispatch and every default machine built in RevertStateMachine
            // goes through this device.
            xamarin = iXamarin;
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// exception thrown for the sub-state machine on certain events that can't be found.
        /// </summary>
        /// <param name="sender">AsyncStateMachine with IComparable (State) and IComparable (Event)</param>
        /// <param name="e"></param>
        private void SubMachineStates_TransitionExceptionThrown(object sender, TransitionExceptionEventArgs<IComparable, IComparable> e)
        {
            // Turns a failed transition into a thrown exception with the state, event and argument
            // formatted invariantly, so the failure is not reported only through the event.
            throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Exception: {0}:{1}:{2}",
                e.StateId,
                e.EventId,
                e.EventArgument));
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// starts the state machine for the AutofacResolver and binds the exception event
        /// </summary>
        /// <returns></returns>
        public void StartMachine(IComparable eventToFire = null, object eventParam = null)
        {
            // Returns at once; the subscription, the events and Start run later on the main
            // thread, so callers cannot tell when the machine is running.
            xamarin.BeginInvokeOnMainThread(async () =>
            {
                // Subscribes before any event fires, so errors from the two opening events reach
                // the handler.
                SubMachineStates.TransitionExceptionThrown += SubMachineStates_TransitionExceptionThrown;
                // Appccelerate's async machine queues events fired before Start and runs them once
                // started, so the order is InitialState, then the chosen event, then Start.
                await SubMachineStates.Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.InitialState);
                // With eventToFire null, NextState fires and carries eventParam; otherwise the
                // given event carries it.
                await SubMachineStates.Fire(eventToFire != null ? eventToFire : RenneDex.BranelinShared.NTAStateEnums.StateEvent.NextState, eventParam);
                await SubMachineStates.Start();
            });
        }

        /// <summary>
        /// starts the state machine for the AutofacResolver and binds the exception event
        /// </summary>
        /// <returns></returns>
        public async Task StartMachineAsync(IComparable eventToFire = null, object eventParam = null)
        {
            // Same sequence as StartMachine, but the returned task completes only after Start has
            // finished on the main thread.
            await xamarin.InvokeOnMainThreadAsync(async () =>
            {
                SubMachineStates.TransitionExceptionThrown += SubMachineStates_TransitionExceptionThrown;
                await SubMachineStates.Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.InitialState);
                await SubMachineStates.Fire(eventToFire != null ? eventToFire : RenneDex.BranelinShared.NTAStateEnums.StateEvent.NextState, eventParam);
                await SubMachineStates.Start();
            });
        }

        /// <summary>
        /// Update Async State Machine to new called from BranelinStateMachine.UpdateStateMachine
        /// </summary>
        /// <param name="newStateMachine">Custom State Machine from RenneDex.StateMachine.CustomStateMachine</param>
        public async void UpdateStateMachine(StateMachineDefinitionBuilder<IComparable, IComparable> newStateMachine, IDataCache dataCache, RefreshViewModel viewModel = null)
        {
            // Builds the custom machine from the definition builder and data cache and keeps it in
            // CustomStateMachine.
            CustomStateMachine = new CustomStateMachine(xamarin, newStateMachine, dataCache);

            // NextStateMachine and PreviousStateMachine resolve BranelinStateMachine the same way
            // and fire on its Branelin, so they follow whatever machine is assigned here.
            var nSM = AutoFacResolver.Resolve<BranelinStateMachine>();
            nSM.Branelin = CustomStateMachine.Branelin;

            // Unlike StartMachine, these calls are not dispatched to the main thread; they run on
            // whatever thread called this method.
            await nSM.Branelin.Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.InitialState);
            await nSM.Branelin.Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.NextState);
            await nSM.Branelin.Start();
            // The old view model is disposed only after the new machine has started.
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
        }

        /// <summary>
        /// Restores the default flow by building a fresh BranelinStateMachine and starting it with
        /// the same InitialState, NextState, Start sequence.
        /// </summary>
        public async void RevertStateMachine()
        {
            IDataCache dataCache = AutoFacResolver.Resolve<IDataCache>();
            // Clears the custom-machine flag and the three cached usernames before the default
            // flow starts, so its screens see none of the earlier values.
            dataCache.HaveNewStateMachine = false;
            dataCache.ReturningUsername = null;
            dataCache.ActivateUsername = null;
            dataCache.RegisteringUsername = null; 
            // Kept in a field so that Dispose can release it later.
            originalStateMachine = new BranelinStateMachine(xamarin);

            var nSM = AutoFacResolver.Resolve<BranelinStateMachine>();
            nSM.Branelin = originalStateMachine.Branelin;

            await nSM.Branelin.Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.InitialState);
            await nSM.Branelin.Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.NextState);
            await nSM.Branelin.Start();
        }

        /// <summary>
        /// Go to the Next State of the state machine
        /// </summary>
        public void NextStateMachine()
        {
            // Fire-and-forget: NextState is queued on the main thread and the method returns
            // before the transition runs.
            xamarin.BeginInvokeOnMainThread(async () =>
            {
                await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin
                              .Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.NextState);
            });
        }

        /// <summary>
        /// go to the previous state of the state machine
        /// </summary>
        public void PreviousStateMachine()
        {
            // Mirrors NextStateMachine but fires PreviousState.
            xamarin.BeginInvokeOnMainThread(async () =>
            {
                await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin
                              .Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.PreviousState);
            });
        }


        /// <summary>
        /// Stop State Machine
        /// </summary>
        public void StopMachine()
        {
            // Stops only SubMachineStates; the Branelin machine used by the next and previous moves
            // keeps running.
            xamarin.BeginInvokeOnMainThread(async () =>
            {
                await SubMachineStates.Stop();
            });
        }

        #endregion Public Methods

        #region IDisposable Support

        /// <summary>
        /// Does nothing when isDisposing is false. When it is true, it removes the handler only if
        /// SubMachineStates was ever assigned.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (SubMachineStates != null)
                {
                    SubMachineStates.TransitionExceptionThrown -= SubMachineStates_TransitionExceptionThrown;
                }
                originalStateMachine?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Part of the standard dispose pattern, which tells the runtime to skip finalizing an
            // object that is already disposed.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
