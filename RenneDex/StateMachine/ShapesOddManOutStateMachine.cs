/*
 * The constructor only forwards the device to TriviaStateMachine and adds nothing else, so this
 * machine behaves exactly as that base class defines.
 */
using System.Runtime.CompilerServices;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.Models;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.StateMachine
{
    public class ShapesOddManOutStateMachine : TriviaStateMachine
    {
        public ShapesOddManOutStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {

        }
    }
}
