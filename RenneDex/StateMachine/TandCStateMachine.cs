/*
 * Steps through a terms-and-conditions flow of three states, InitialState, TandCState and Done,
 * advanced only by NextState, with InitialState available as a reset from the later two. Each
 * entry raises a plain EventHandler with null arguments through the device's
 * BeginInvokeOnMainThread. Done also calls the base class's NextStateMachine. The passive machine
 * is stored in SubMachineStates.
 */
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using Xamarin.Essentials;
using static RenneDex.StateMachine.TandCStateMachine;

namespace RenneDex.StateMachine
{
    public class TandCStateMachine : BaseStateMachine
    {
        public TandCStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
            // The type is written as System.IComparable because this file has no using directive
            // for System.
            StateMachineDefinitionBuilder<System.IComparable, System.IComparable> builder = new StateMachineDefinitionBuilder<System.IComparable, System.IComparable>();

            builder.DefineHierarchyOn(NTAStateEnums.State.InitialState)
                .WithHistoryType(HistoryType.None);

            // Initial Handler
            builder.In(NTAStateEnums.State.InitialState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnInitialState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.NextState).Goto(TandCState.TandCState);

            builder.In(TandCState.TandCState)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnTandCState?.Invoke(this, null);
                    });
                })
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState)
                .On(NTAStateEnums.StateEvent.NextState).Goto(TandCState.Done);

            // The entry actions run in the order they were added: the first only queues
            // OnDoneState through BeginInvokeOnMainThread, while NextStateMachine is called
            // directly inside the transition.
            builder.In(TandCState.Done)
                .ExecuteOnEntry(() =>
                {
                    xamarin.BeginInvokeOnMainThread(() =>
                    {
                        OnDoneState?.Invoke(this, null);
                    });
                })
                .ExecuteOnEntry(() => NextStateMachine())
                .On(NTAStateEnums.StateEvent.InitialState).Goto(NTAStateEnums.State.InitialState);

            builder.WithInitialState(NTAStateEnums.State.InitialState);

            var definition = builder.Build();
            SubMachineStates = definition.CreatePassiveStateMachine("TandCStates");
        }

        public event System.EventHandler OnInitialState;
        public event System.EventHandler OnTandCState;
        public event System.EventHandler OnDoneState;

        public enum TandCState
        {
            TandCState,
            Done
        };
    }
}
