/*
 * Pairs a site string with a state machine for a web view.
 */
using Appccelerate.StateMachine;
using System;

namespace RenneDex
{
    public class URLDataForWebView
    {
        public IAsyncStateMachine<IComparable, IComparable> SubMachineStates { get; set; }
        public string Site { get; set; }
    }
}
