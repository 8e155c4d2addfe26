/*
 * Adds no behaviour of its own: the constructor only passes the device to TriviaStateMachine, so
 * states, events and transitions all come from that base class.
 */
using System.Runtime.CompilerServices;
using Appccelerate.StateMachine.AsyncMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.BranelinShared.NTAStateEnums;
using Appccelerate.StateMachine;
using RenneDex.Models;

namespace RenneDex.StateMachine
{
    public class NameTheImageStateMachine : TriviaStateMachine
    {
        public NameTheImageStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {

        }
    }
}
