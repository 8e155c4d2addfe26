/*
 * The one-line constructor hands the device to TriviaStateMachine, and this class defines no
 * states, events or transitions of its own.
 */
using System.Runtime.CompilerServices;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine.States;
using RenneDex.Models;

namespace RenneDex.StateMachine
{
    public class SimonStateMachine : TriviaStateMachine
    {
        public SimonStateMachine(IXamarinFormsDevice device) : base(device) { }
    }
}
