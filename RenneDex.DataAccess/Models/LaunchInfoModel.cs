/*
 * Launch state for a program: commitment days and status, onboarding and start flags, a locked
 * count and a start date; the nullable ones can stay unset.
 */
using RenneDex.DataAccess.Enums;
using System;

namespace RenneDex.DataAccess.Models
{
    public class LaunchInfoModel
    {
        public int? CurrentCommitmentDays { get; set; }

        public CommitmentStatus? CommitmentStatus { get; set; }

        public bool OnboardingComplete { get; set; }

        public int? LockedCount { get; set; }

        public bool IsFeatured { get; set; }

        public bool IsStarted { get; set; }

        public DateTime? ProgramStartDate { get; set; }
    }
}
