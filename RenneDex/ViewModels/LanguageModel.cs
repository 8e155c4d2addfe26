/*
 * Pairs a display text with a culture code for a language choice.
 */
namespace RenneDex.ViewModels
{
    public record LanguageModel(string Text, string CultureCode);
}
