/*
 * A label whose text is made of spans (FormattedText), with the standard label's behaviour.
 */
namespace RenneDex.Controls
{
    public class FormattedBranelinLabel : DefaultBranelinLabel
    {
    }
}
