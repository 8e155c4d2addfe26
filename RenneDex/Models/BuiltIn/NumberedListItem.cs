/*
 * Pairs a string value with an integer index.
 */
namespace RenneDex.Models.BuiltIn
{
    public class NumberedListItem
    {
        public int Index { get; set; }
        public string Value { get; set; }
    }
}
