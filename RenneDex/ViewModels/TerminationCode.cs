/*
 * Gives the ways a session can end the explicit integers 0 through 3.
 */
using JetBrains.Annotations;
using RenneDex.Models.BranelinAPI;

namespace RenneDex.ViewModels {
    public enum TerminationCode
    {
        Done = 0,
        UserAbort = 1,
        Movement = 2,
        Skip = 3
    }
}
