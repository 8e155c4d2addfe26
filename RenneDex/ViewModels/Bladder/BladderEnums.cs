namespace RenneDex.ViewModels.Bladder
{
    /// <summary>
    /// What the step progress screen walks through: a challenge's steps or a resource's.
    /// </summary>
    public enum StepProgressMode
    {
        Challenge,
        Resource,
    }

    /// <summary>
    /// The kinds of page in the bladder assessment.
    /// </summary>
    public enum BladderQuestionType
    {
        Survey,
        Anatomy,
        FinalInformation,
    }
}
