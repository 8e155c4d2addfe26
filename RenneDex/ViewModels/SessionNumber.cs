namespace RenneDex.ViewModels
{
    /// <summary>
    /// The numbers IDataCache.TrainingSessionNumber takes: the day's first or second session.
    /// </summary>
    public static class SessionNumber
    {
        public const int First = 1;
        public const int Second = 2;
    }
}
