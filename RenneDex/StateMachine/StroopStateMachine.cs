/*
 * Runs the trivia state flow unchanged, adding no states, events or transitions.
 */
using RenneDex.Services;

namespace RenneDex.StateMachine
{
    public class StroopStateMachine : TriviaStateMachine
    {
		#region *} Constructor {*
		public StroopStateMachine(IXamarinFormsDevice xamarin) : base(xamarin)
        {
			
		}
		#endregion
	}
}
