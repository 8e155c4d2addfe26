namespace RenneDex.Services
{
    /// <summary>
    /// The survey type the server gives each micro-evaluation survey.
    /// </summary>
    public enum MicroEvalType
    {
        SteadiPlus = 0,
        Likert = 1,
    }
}
