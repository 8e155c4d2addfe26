/*
 * Defines a three-state flow, Initial to Celebration to Done, on a passive Appccelerate state
 * machine stored in SubMachineStates. NextState advances one step, and InitialState returns to the
 * start from Celebration or Done. Each entry action posts its matching public event to the main
 * thread through xamarin. Celebration entry awaits the async view handler before it raises
 * OnCelebrationState.
 */
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using System;

namespace RenneDex.StateMachine
{
    public class CelebrationStateMachine : BaseStateMachine
    {
        public event EventHandler OnInitialState;

        public event AsyncEventHandler OnCelebrationViewState;

        public event EventHandler OnCelebrationState;

        public event AsyncEventHandler OnDoneState;

        public CelebrationStateMachine(IXamarinFormsDevice xamarin, IDataCache dataCache) : base(xamarin)
        {
            // States and events are keyed as IComparable, so the shared NTAStateEnums values and
            // the private CelebrationState values can sit in one machine.
            var builder = new Appccelerate.StateMachine.AsyncMachine.StateMachineDefinitionBuilder<IComparable, IComparable>();
            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(Appccelerate.StateMachine.HistoryType.None);


            builder.In(NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() => OnInitialState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.NextState).Goto(CelebrationState.CelebrationState);

            builder.In(CelebrationState.CelebrationState)
                .ExecuteOnEntry(() =>
                {
                    // OnCelebrationViewState is awaited first, so OnCelebrationState subscribers
                    // see the view work finished. With no view subscriber the await is skipped and
                    // OnCelebrationState still fires.
                    xamarin.BeginInvokeOnMainThread(async () =>
                    {
                        if (OnCelebrationViewState != null)
                        {
                            await OnCelebrationViewState(this, null);
                        }

                        OnCelebrationState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(CelebrationState.Done);

            builder.In(CelebrationState.Done)
                .ExecuteOnEntry(() => {
                    xamarin.BeginInvokeOnMainThread(() => OnDoneState?.Invoke(this, null));
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            builder.WithInitialState(NTAStateEnums.State.InitialState);
            var passiveDefinition = builder.Build();
            SubMachineStates = passiveDefinition.CreatePassiveStateMachine("CelebrationStates");
        }

        enum CelebrationState
        {
            CelebrationState,
            Done,
        }
    }
}
