using System;
using System.Threading.Tasks;

namespace RenneDex
{
    /// <summary>
    /// Event raised when a state machine enters a state; the handler's work can be awaited.
    /// </summary>
    public delegate Task AsyncEventHandler(object sender, EventArgs e);

    /// <summary>
    /// As AsyncEventHandler, carrying the value the state hands to its screen.
    /// </summary>
    public delegate Task AsyncEventHandlerParams(object sender, object args);
}
