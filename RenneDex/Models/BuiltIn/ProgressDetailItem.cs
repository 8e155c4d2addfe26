/*
 * Holds a header string and a body string.
 */
namespace RenneDex.Models.BuiltIn
{
    public class ProgressDetailItem
    {
        public string Header { get; set; }
        public string Body { get; set; }
    }
}
