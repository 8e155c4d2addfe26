/*
 * Pain severity scale, numbered 0 to 3 in declaration order.
 */
namespace RenneDex.Models.BranelinAPI
{
    public enum PainLevel
    {
        None,
        Mild,
        Moderate,
        Severe
    }
}
