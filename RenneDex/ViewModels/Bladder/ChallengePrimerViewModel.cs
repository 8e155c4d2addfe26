/*
 * Shows a course's challenge primer as HTML converted from Markdown. Two commands move the course
 * work state machine forward, either into the challenge or down the skip path.
 */
using System.Windows.Input;
using Markdig;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.DataAccess.Models;
using RenneDex.Services;
using RenneDex.StateMachine;

namespace RenneDex.ViewModels.Bladder
{
    public class ChallengePrimerViewModel : ViewModel
    {
        private string _challengePrimerText;
        public string ChallengePrimerText
        {
            get => _challengePrimerText;
            set => Set(ref _challengePrimerText, value);
        }

        public ChallengePrimerViewModel()
        {
        }

        public void Init(EducationCourse course)
        {
            // A null primer stays null instead of being passed to Markdig; otherwise the shared
            // pipeline from BranelinUtils renders it.
            ChallengePrimerText = (course.ChallengePrimerText == null)
                ? null
                : Markdown.ToHtml(course.ChallengePrimerText, BranelinUtils.MarkdownPipelineInstance);
        }

        /// <summary>
        /// Both commands are built once per instance and resolve the state machine only when
        /// executed.
        /// </summary>
        public ICommand StartChallengeCommand { get; } = new AsyncCommand(async () =>
        {
            await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
        });

        /// <summary>
        /// Unlike StartChallengeCommand, the Fire call here is not awaited, so the command returns
        /// before the skip transition is known to have finished.
        /// </summary>
        public ICommand SkipChallengeCommand { get; } = new Command(() =>
        {
            AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(BladderCourseWorkStateMachine.BladderCourseWorkEvent.SkipChallenge);
        });
    }
}
