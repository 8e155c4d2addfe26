/*
 * Turns home-screen menu and back events into transitions on the shared state machine: main menu
 * fires BalanceTrainingSettings, back fires Launchpad.
 */
using System;
using System.Threading.Tasks;
using RenneDex.BranelinShared;
using RenneDex.StateMachine;
using static RenneDex.AutoFacResolver;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.ViewModels
{
    public class Branelin9HomeScreenViewModel : ViewModel
    {
        public override async void OnMainMenu(object sender, EventArgs e)
        {
            // The state machine is resolved from the container on every call; this handler awaits
            // the transition.
            await Resolve<BranelinStateMachine>().Branelin.Fire(StateEvent.BalanceTrainingSettings).ConfigureAwait(true);
        }
        
        public override void OnBackClicked(object sender, EventArgs e)
        {
            // The result of Fire is not awaited here.
            Resolve<BranelinStateMachine>().Branelin.Fire(StateEvent.Launchpad);
        }
    }
}
