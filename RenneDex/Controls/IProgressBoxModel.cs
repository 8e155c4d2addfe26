namespace RenneDex.Controls
{
    /// <summary>
    /// An item of the progress boxes (empty or filled), chosen between by ProgressBoxTemplateSelector.
    /// </summary>
    public interface IProgressBoxModel
    {
    }
}
