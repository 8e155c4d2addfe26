/*
 * Onboarding choices for training setup plus a reading time in milliseconds; each is nullable, so
 * any can be left unset.
 */
using RenneDex.DataAccess.Enums;

namespace RenneDex.DataAccess.Models.OnBoarding
{
    public class UserTrainingSetupModel
    {
        public TrainingSetupChairStandup? ChairStandup { get; set; }
        public TrainingSetupMobilityLevel? MobilityLevel { get; set; }
        public TrainingSetupGameStyle? GameStyle { get; set; }
        public int? ReadingMilliseconds { get; set; }
    }
}
