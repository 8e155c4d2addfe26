/*
 * Turns a server flow written as JSON into a builder and adds entry actions the way
 * CustomStateMachine does. The test then drives the resulting passive machine by firing events and
 * records each state it enters. A second test checks that a missing or empty definition yields no
 * builder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenneDex.BranelinShared;
using RenneDex.StateMachine;
using Xunit;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.Tests.StateMachine
{
    // The flow the server sends (GET Me/TrainingStateMachine) becomes the machine the app runs, as
    // CustomStateMachine completes it: entry actions added per state, then the initial state.
    public class StateMachineBuilderTest
    {
        /// <summary>
        /// Only Launchpad, Training and Login get entry actions below, so entering InitialState
        /// records nothing. Login declares no transitions and is a dead end.
        /// </summary>
        private const string ServerFlow = @"{
            ""initialState"": ""InitialState"",
            ""states"": [
                { ""thisState"": ""InitialState"", ""transitions"": { ""NextState"": ""Launchpad"" } },
                { ""thisState"": ""Launchpad"", ""transitions"": { ""Training"": ""Training"", ""ReLogin"": ""Login"" } },
                { ""thisState"": ""Training"", ""transitions"": { ""PreviousState"": ""Launchpad"" } },
                { ""thisState"": ""Login"", ""transitions"": { } }
            ]
        }";

        [Fact]
        public async Task ServerFlowBuildsAMachineThatMovesOnItsEvents()
        {
            var definition = JsonConvert.DeserializeObject<NTAStateMachineDefinition>(ServerFlow);
            var builder = StateMachineBuilder.BuildStateMachine(definition);
            var entered = new List<State>();
            foreach (State state in new[] { State.Launchpad, State.Training, State.Login })
            {
                // Each iteration captures its own loop variable, so each action records the state
                // it was added for.
                builder.In(state).ExecuteOnEntry(() => entered.Add(state));
            }

            builder.WithInitialState(State.InitialState);
            var machine = builder.Build().CreatePassiveStateMachine("StateMachineFromBacked");

            // This fires before Start, so the passive machine queues the event. Start then enters
            // InitialState and runs the queued NextState into Launchpad.
            await machine.Fire(StateEvent.NextState);
            await machine.Start();
            await machine.Fire(StateEvent.Training);
            // Training declares only PreviousState, so the machine stays in Training and records
            // no entry; the next PreviousState still applies from there.
            await machine.Fire(StateEvent.HomeStandard);   // not in the flow: declined
            await machine.Fire(StateEvent.PreviousState);
            await machine.Fire(StateEvent.ReLogin);

            // InitialState is absent because it has no entry action. Launchpad appears twice: once
            // through NextState and once through PreviousState.
            Assert.Equal(new[] { State.Launchpad, State.Training, State.Launchpad, State.Login }, entered);
        }

        [Fact]
        public void NoFlowGivesNoMachine()
        {
            // LoginViewModel keeps the default flow when the builder is null.
            Assert.Null(StateMachineBuilder.BuildStateMachine(null));
            // A definition with no states counts as no flow too.
            Assert.Null(StateMachineBuilder.BuildStateMachine(new NTAStateMachineDefinition()));
        }
    }
}
