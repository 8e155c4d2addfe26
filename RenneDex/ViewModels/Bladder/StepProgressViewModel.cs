/*
 * Runs a sequence of step view models for the bladder screens in one of two modes. In challenge
 * mode the steps come from the cloud API, filtered by the user's anatomical preference and sorted.
 * In resource mode four fixed lesson steps are built locally. InitAsync must run first: it fills
 * StepViewModels, resets the progress counters and raises InitComplete. Each step gets
 * OnStepCompleted as its completion callback, which either advances or, on the last step, moves a
 * state machine on, while OnBackClicked steps backward; both raise CurrentStepChanged and, in
 * challenge mode, send an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Utilities;

namespace RenneDex.ViewModels.Bladder
{
    public class StepProgressViewModel : ViewModel
    {
        /// <summary>
        /// This is a special step that requires a custom-built step view model
        /// </summary>
        private const string IrritantCustomQuiz = "BI.Custom.LimitBeverages";

        private readonly BranelinCloudAPI _api;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;

        private int _progressCount;
        private int _progressTotal;

        /// <summary>
        /// Zero-based position in StepViewModels. ProgressCount is kept at this value plus one
        /// wherever the index changes.
        /// </summary>
        public int CurrentStepIndex { get; private set; }

        public IReadOnlyList<BaseStepViewModel> StepViewModels { get; private set; }
        public ViewModel CurrentStepViewModel { get; private set; }
        public string Title { get; private set; }

        /// <summary>
        /// Set by InitAsync. It selects which analytics events are sent and which state machine is
        /// driven after the last step.
        /// </summary>
        public StepProgressMode StepProgressMode { get; private set; }

        public int ProgressCount
        {
            get => _progressCount;
            set => this.Set(ref _progressCount, value, nameof(ProgressCount));
        }

        public int ProgressTotal
        {
            get => _progressTotal;
            set => this.Set(ref _progressTotal, value, nameof(ProgressTotal));
        }

        /// <summary>
        /// Read only in resource mode, so it must be set before InitAsync is called. A null or
        /// unhandled kind yields no steps, and InitComplete is then never raised.
        /// </summary>
        public BladderResourceKind? BladderResourceKind { get; set; }


        /// <summary>
        /// Raised only when InitAsync finishes with a non-null step list. Subscribers can then read
        /// StepViewModels and CurrentStepViewModel.
        /// </summary>
        public System.Action InitComplete;
        /// <summary>
        /// Raised after each move forward or back, once CurrentStepIndex, CurrentStepViewModel and
        /// ProgressCount have already been updated.
        /// </summary>
        public System.Action CurrentStepChanged;

        public StepProgressViewModel(
            BranelinCloudAPI api,
            IDataCache dataCache,
            IEventService eventService)
        {
            _api = api;
            _dataCache = dataCache;
            _eventService = eventService;
        }

        /// <summary>
        /// The awaits here capture the caller's context, so code after them resumes there even
        /// though the helper methods use ConfigureAwait(false) internally.
        /// </summary>
        public async Task InitAsync(StepProgressMode stepProgressMode)
        {
            this.StepProgressMode = stepProgressMode;

            IReadOnlyList<BaseStepViewModel> steps = null;
            // Any mode other than these two leaves steps null, which ends initialization early.
            switch (stepProgressMode)
            {
                case StepProgressMode.Challenge:
                    steps = await InitializeChallengeMode();
                    break;
                case StepProgressMode.Resource:
                    steps = await InitializeResourcesMode();
                    break;
            }

            // On a null result the previous StepViewModels, index and counters stay as they were,
            // and no event is raised.
            if (steps == null)
            {
                return;
            }

            this.StepViewModels = steps;

            this.CurrentStepIndex = 0;
            // With an empty list, CurrentStepViewModel becomes null while ProgressCount reads 1
            // and ProgressTotal reads 0.
            this.CurrentStepViewModel = this.StepViewModels.FirstOrDefault();

            this.ProgressCount = 1;
            this.ProgressTotal = this.StepViewModels.Count;

            this.InitComplete?.Invoke();
        }

        public override void OnBackClicked(object sender, EventArgs e)
        {
            // On the first step, going back does nothing and sends no event.
            if (this.CurrentStepIndex > 0)
            {
                this.CurrentStepIndex = this.CurrentStepIndex - 1;
                this.CurrentStepViewModel = this.StepViewModels[this.CurrentStepIndex];
                this.ProgressCount = this.CurrentStepIndex + 1;
                this.CurrentStepChanged?.Invoke();

                // The index has already been decremented, so CurrentStepIndex + 2 reports the
                // 1-based number of the step being left. Going back from index 2 leaves index 1
                // and reports step 3.
                if (this.StepProgressMode is StepProgressMode.Challenge)
                {
                    // challenge bladder step end
                    _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                    {
                        { "screen", "bladder challenge step" },
                        { "type", "button" },
                        { "purpose", "navigate to previous screen" },
                        { "label", "back" },
                        { "course", EducationCourse.CourseToTitle(_dataCache.CurrentBladderCourseId) },
                        { "step number", CurrentStepIndex + 2 },
                    });
                }
            }
        }

        private async Task<IReadOnlyList<BaseStepViewModel>> InitializeChallengeMode()
        {
            // Title is set before any await, so it is in place even when the API call later
            // returns null.
            this.Title = AppResources.Challenge;

            List<ChallengeStep> challengeSteps = await _api.GetChallengeSteps(_dataCache.Token, _dataCache.CurrentBladderCourseId).ConfigureAwait(false);
            // A null step list from the API makes InitAsync stop without steps.
            if (challengeSteps == null)
            {
                return null;
            }

            // If the settings call returns null, the preference passed on is null. Only steps
            // marked GenderApplicability.All then survive the filter.
            UserSettings userSettings = await _api.GetUserSettings(_dataCache.Token).ConfigureAwait(false);
            // The filter runs before the sort, so SortIndex order applies only to the steps that
            // remain.
            challengeSteps = challengeSteps
                .Where(cs => Utility.IsGenderApplicabilityMatch(cs.GenderApplicability, userSettings?.BladderAnatomicalPreference))
                .OrderBy(cs => cs.SortIndex)
                .ToList();

            List<BaseStepViewModel> steps = new List<BaseStepViewModel>();
            for (int i = 0; i < challengeSteps.Count; i++)
            {
                ChallengeStep step = challengeSteps[i];
                // isLastStep is set from the position in the filtered challengeSteps list, not
                // from the position in steps.
                bool isLastStep = i == (challengeSteps.Count - 1);
                // A step that is neither Standard nor carries the IrritantCustomQuiz code adds
                // nothing to steps. A Standard step that also carries that code adds two view
                // models.
                if (step.StepMode is StepMode.Standard)
                {
                    steps.Add(new StandardChallengeStepViewModel
                    {
                        Heading = step.Heading,
                        BodyTextComponents = step.BodyTextComponents,
                        WarningText = step.WarningText,
                        StepCompleted = OnStepCompleted,
                        IsLastStep = isLastStep,
                    });
                }

                // special steps that don't have a canned model
                if (step.Code == IrritantCustomQuiz)
                {
                    // This custom step gets no heading or body from the API; only the completion
                    // callback and last-step flag are passed in.
                    CustomIrritantChallengeViewModel customIrritantChallengeViewModel = new CustomIrritantChallengeViewModel
                    {
                        StepCompleted = OnStepCompleted,
                        IsLastStep = isLastStep,
                    };
                    steps.Add(customIrritantChallengeViewModel);
                }
            }

            return steps;
        }

        /// <summary>
        /// Only TalkToDoctor builds steps. Any other kind, or null, returns null.
        /// </summary>
        private async Task<IReadOnlyList<BaseStepViewModel>> InitializeResourcesMode()
        {
            switch (this.BladderResourceKind)
            {
                case RenneDex.DataAccess.Enums.BladderResourceKind.TalkToDoctor:
                    this.Title = AppResources.Bladder_Resources_TalkToDoctor;
                    // The first step has text only: a resource heading and one default-style body
                    // paragraph.
                    BaseStepViewModel resourceStep1 = new StandardLessonStepViewModel
                    {
                        StepCompleted = OnStepCompleted,
                        BodyTextComponents = new[]
                        {
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.H_CourseWorkResource,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_1_H,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.B_LessonDefault,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_1_B,
                            },
                        },
                    };
                    // The SVG resources load one after another, and each load finishes before its
                    // step is built.
                    BaseStepViewModel resourceStep2 = new StandardLessonStepViewModel
                    {
                        HasImage = true,
                        SvgDataString = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.toilet.svg").ConfigureAwait(false),
                        StepCompleted = OnStepCompleted,
                        BodyTextComponents = new[]
                        {
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.H_CourseWorkResource,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_2_H,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.H_CourseWorkResourceSubhead,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_2_H1,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.B_CourseWorkResource,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_2_B1,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.H_CourseWorkResourceSubhead,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_2_H2,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.B_CourseWorkResource,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_2_B2,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.H_CourseWorkResourceSubhead,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_2_H3,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.B_CourseWorkResource,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_2_B3,
                            },
                        },
                    };
                    BaseStepViewModel resourceStep3 = new StandardLessonStepViewModel
                    {
                        HasImage = true,
                        SvgDataString = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.doctor.svg").ConfigureAwait(false),
                        StepCompleted = OnStepCompleted,
                        BodyTextComponents = new[]
                        {
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.H_CourseWorkResource,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_3_H,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.B_LessonDefault,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_3_B,
                            },
                        },
                    };
                    // Only this fourth step sets IsLastStep. The three steps before it leave the
                    // flag at its default.
                    BaseStepViewModel resourceStep4 = new StandardLessonStepViewModel
                    {
                        HasImage = true,
                        SvgDataString = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.papers.svg").ConfigureAwait(false),
                        StepCompleted = OnStepCompleted,
                        IsLastStep = true,
                        BodyTextComponents = new[]
                        {
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.H_CourseWorkResource,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_4_H,
                            },
                            new LocalizedTextComponent
                            {
                                Style = DataAccess.Enums.ParagraphStyle.B_LessonDefault,
                                Text = AppResources.Bladder_Resources_TalkToDoctor_4_B,
                            },
                        },
                    };

                    return new[]
                    {
                        resourceStep1,
                        resourceStep2,
                        resourceStep3,
                        resourceStep4,
                    };
            }


            return null;
        }

        /// <summary>
        /// Passed to every step as StepCompleted and called when that step finishes. extraTitle and
        /// extraData add one optional key to the analytics event.
        /// </summary>
        private async Task OnStepCompleted(string extraTitle = null, string extraData = null)
        {
            // Taken before the index moves, so the label and the final branch describe the step
            // just finished. With 4 steps, finishing index 3 gives isLast true.
            bool isLast = this.CurrentStepIndex == this.StepViewModels.Count - 1;

            if (this.StepProgressMode is StepProgressMode.Challenge)
            {
                // challenge bladder step end
                var eventData = new Dictionary<string, object>
                {
                    { "screen", "bladder challenge step" },
                    { "type", "button" },
                    { "purpose", "advance to next screen" },
                    { "label", isLast ? "done" : "continue" },
                    { "course", EducationCourse.CourseToTitle(_dataCache.CurrentBladderCourseId) },
                    { "step number", CurrentStepIndex + 1 },
                };

                // extraTitle must not equal any of the six keys above, since Dictionary.Add throws
                // ArgumentException on a duplicate key.
                if (!string.IsNullOrEmpty(extraTitle)) 
                {
                    eventData.Add(extraTitle, extraData);
                }

                _eventService.TrackEvent("app_link_tapped", eventData);
            }

            // On any step but the last, the index moves forward by one and the step, counter and
            // change event follow.
            if (this.CurrentStepIndex < this.StepViewModels.Count - 1)
            {
                this.CurrentStepIndex = this.CurrentStepIndex + 1;
                this.CurrentStepViewModel = this.StepViewModels[this.CurrentStepIndex];
                this.ProgressCount = this.CurrentStepIndex + 1;
                this.CurrentStepChanged?.Invoke();
            }
            else if (isLast)
            {
                // Reached only on the last step. With an empty list the index is 0 and Count - 1
                // is -1, so neither branch runs.
                switch (this.StepProgressMode)
                {
                    case StepProgressMode.Challenge:
                        // Challenge mode completes by firing NextState on the course-work state
                        // machine's sub-states.
                        await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState).ConfigureAwait(false);
                        break;

                    case StepProgressMode.Resource:
                        // Resource mode starts the home screen state machine again with null
                        // arguments.
                        AutoFacResolver.Resolve<StateMachine.Bladder.BladderHomeScreenStateMachine>().StartMachine(null, null);
                        break;
                }
            }
        }
    }
}
