namespace RenneDex.StateMachine
{
    /// <summary>
    /// Marks the app's state machines (BaseStateMachine and its kinds).
    /// </summary>
    public interface IStateMachine
    {
    }
}
