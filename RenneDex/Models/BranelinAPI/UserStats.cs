/*
 * Holds a count of balance sessions that starts at zero.
 */
namespace RenneDex.Models.BranelinAPI
{
    public class UserStats
    {
        public int BalanceSessions { get; set; } = 0;
    }
}
