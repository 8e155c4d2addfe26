/*
 * Decides whether content tagged with a GenderApplicability applies to a user's gender, as
 * reported by BranelinCloudAPI. The bladder step screens use it to filter challenge steps.
 */
using RenneDex.DataAccess.Enums;
using RenneDex.Services;

namespace RenneDex.Utilities
{
    public static class Utility
    {
        public static bool IsGenderApplicabilityMatch(GenderApplicability genderApplicability, BranelinCloudAPI.Gender? gender)
        {
            switch (genderApplicability)
            {
                case GenderApplicability.All:
                    // All matches any gender, including null.
                    return true;
                case GenderApplicability.Female:
                    return gender == BranelinCloudAPI.Gender.Female;
                case GenderApplicability.Male:
                    return gender == BranelinCloudAPI.Gender.Male;
                case GenderApplicability.GenderDiverse:
                    return gender == BranelinCloudAPI.Gender.GenderDiverse;
                // Any other value, including one not declared in the enum, never matches. A null
                // gender matches only the All case above.
                default:
                    return false;
            }

        }
    }
}
