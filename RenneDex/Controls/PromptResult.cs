namespace RenneDex.Controls
{
    /// <summary>
    /// Answer of a prompt dialog: whether it was confirmed, and the text entered.
    /// </summary>
    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Text { get; set; }
    }
}
