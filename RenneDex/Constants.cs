using System.Collections.Generic;

namespace RenneDex
{
    public static class Constants
    {
        /// <summary>
        /// Dual-task codes that have a demo mode (the same list ViewModel holds).
        /// </summary>
        public static List<string> DualTaskCodeWithOptions { get; } = new List<string>() { "game_simon", "game_dots", "game_digit" };
    }
}
