/*
 * A piece of text paired with its paragraph style.
 */
using RenneDex.DataAccess.Enums;

namespace RenneDex.DataAccess.Models
{
    public class LocalizedTextComponent
    {
        public ParagraphStyle Style { get; set; }
        public string Text { get; set; }
    }
}
