/*
 * Collects a too easy, just right or too hard rating after a practice round, posts it to the cloud
 * and moves to the next state. Each of the three answers gets BecameSelected as its callback, and
 * that callback clears the other answers, so at most one stays selected. Init preselects just
 * right, which enables Continue. Continue fills the static SessionFeedbackData holder and posts a
 * session feedback record. It then fires the PDEF PostBlurb event or the bladder NextState event
 * depending on the current program. It closes the session when the exercise index has reached the
 * plan's exercise count.
 */
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using RenneDex.Services;
using RenneDex.StateMachine.Bladder;
using RenneDex.BranelinShared;
using RenneDex.Models.BranelinAPI;

namespace RenneDex.ViewModels.Onboarding
{
	public class PracticeFeedbackViewModel : ViewModel
	{
        /// <summary>
        /// The list is fixed in the order Easy, JustRight, Hard, and only IsSelected changes on its
        /// items.
        /// </summary>
        private readonly List<FeedbackAnswer> _answers;
        private readonly IDataCache _dataCache;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IPopupService _popupService;
        private ICommand _continueCommand;

        public PracticeFeedbackViewModel(IDataCache dataCache, BranelinCloudAPI cloudApi, IPopupService popupService)
        {
            _dataCache = dataCache;
            _cloudApi = cloudApi;
            _popupService = popupService;

            _answers = new List<FeedbackAnswer>
            {
                new FeedbackAnswer(
                    AppResources.EHPDEF_TooEasy,
                    UserDifficulty.Easy,
                    BecameSelected),
                new FeedbackAnswer(
                    AppResources.EHPDEF_JustRight,
                    UserDifficulty.JustRight,
                    BecameSelected),
                new FeedbackAnswer(
                    AppResources.EHPDEF_TooHard,
                    UserDifficulty.Hard,
                        BecameSelected)
            };

            // This is a Xamarin.Forms Command, so it is only enabled when AnyAnswerSelected
            // returns true; BecameSelected refreshes it.
            ContinueCommand = new Command(ExecuteContinueCommand, AnyAnswerSelected);
        }

        public void Init()
        {
            // Setting IsSelected to true goes through the answer's callback, which clears the
            // other answers and refreshes ContinueCommand.
            var selected = Answers.FirstOrDefault(a => a.UserDifficulty == UserDifficulty.JustRight);
            if (selected != null)
                selected.IsSelected = true;
        }

        private bool AnyAnswerSelected() => Answers.Any(a => a.IsSelected);

        /// <summary>
        /// This handler is async void because Command takes a synchronous action, so the caller
        /// does not await it.
        /// </summary>
        private async void ExecuteContinueCommand()
        {
            await _popupService.ShowActivityPopup(false, false);
            // A new feedback object replaces whatever the static holder held, each time Continue
            // is pressed.
            SessionFeedbackData.SessionFeedback = new Models.BranelinAPI.SessionFeedback();
            if (_dataCache.Me != null)
                SessionFeedbackData.SessionFeedback.UserId = new Guid(_dataCache.Me.Id);
            SessionFeedbackData.SessionFeedback.FeedbackTime = DateTime.Now;
            SessionFeedbackData.SessionFeedback.SoftwareVersion = ReflectionStuff.SoftwareVersion();

            var branelinSessionFeedback = new BranelinSessionFeedback
            {
                BranelinSessionId = _dataCache.BranelinSessionId,
                FeedbackAt = DateTimeOffset.Now,
                FeedbackMode = FeedbackMode.PhysicalSubjectiveRateOfDifficulty,
                PhysicalSubjective = Answers.FirstOrDefault(a => a.IsSelected)?.UserDifficulty
            };

            var response = await _cloudApi.PostSessionFeedbackAsync(_dataCache.Token, branelinSessionFeedback);

            if (_dataCache.CurrentProgram == BranelinProgram.PelvicDynamicExcursionFirm)
            {
                // A null response stores null blurbs and a null icon rather than throwing.
                _dataCache.UpcomingBlurbs = response?.BlurbModels;
                _dataCache.UpcomingBlurbDefaultIcon = response?.BlurbIcon;

                await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(PDEFStateMachine.PDEFStateEvent.PostBlurb);
            }
            else
            {
                await AutoFacResolver.Resolve<BladderTrainingStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }

            //if we're done close our session
            if (_dataCache.CurrentExerciseIndex >= _dataCache.Me?.RtTrainingLevel?.Exercises?.Count)
            {
                await HttpServiceUtils.CloseCurrentSession(_cloudApi);
            }

            await _popupService.HideActivityPopup();
        }

        public ICommand ContinueCommand
        {
            get => _continueCommand;
            set => _continueCommand = value;
        }

        public List<FeedbackAnswer> Answers => _answers;

        /// <summary>
        /// This runs only when an answer turns true. Clearing the others sets them to false, which
        /// does not re-invoke the callback, so there is no recursion. The answers are compared by
        /// reference.
        /// </summary>
        private void BecameSelected(FeedbackAnswer selectedFeedbackAnswer)
        {
            foreach (var feedbackAnswer in Answers)
            {
                if (feedbackAnswer != selectedFeedbackAnswer)
                    feedbackAnswer.IsSelected = false;
            }

            ((Command)ContinueCommand).ChangeCanExecute();
        }

        public class FeedbackAnswer : BaseNotifyPropertyChanged
        {
            private bool _isSelected;
            private readonly Action<FeedbackAnswer> _becameSelected;
            private readonly string _displayText;
            private readonly UserDifficulty _userDifficulty;

            public FeedbackAnswer(string displayText, UserDifficulty userDifficulty, Action<FeedbackAnswer> becameSelected)
            {
                _displayText = displayText;
                _userDifficulty = userDifficulty;
                _becameSelected = becameSelected;
            }

            public string DisplayText => _displayText;
            public UserDifficulty UserDifficulty => _userDifficulty;

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    // The callback runs only when SetField reports a change and the new value is
                    // true, so reselecting an already selected answer does nothing.
                    if(SetField(ref _isSelected, value) && value)
                        _becameSelected?.Invoke(this);
                }
            }
        }
    }
}
