/*
 * Back from the bladder home screen fires Launchpad on the main state machine.
 */
using System;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Bladder
{
    public class BladderHomeViewModel : ViewModel
    {
        public override void OnBackClicked(object sender, EventArgs e)
        {
            AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(BranelinShared.NTAStateEnums.StateEvent.Launchpad);
        }
    }
}
