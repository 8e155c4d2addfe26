using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.DataAccess.Services;
using RenneDex.Models.DB;
using RenneDex.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels.Training
{
    public class TrainingCognitiveViewModel : ViewModel
    {
        #region Fields

        protected readonly BranelinCloudAPI _cloudApi;
        protected readonly IDataCache _dataCache;
        protected readonly IPopupService _popupService;
        protected readonly ISoundService _soundService;
        protected readonly AppTracking.IEventService _eventService;
        
        private string timerText;
        private CurrentStats currentTriviaStats;

        #endregion Fields

        #region Constructors

        public TrainingCognitiveViewModel(BranelinCloudAPI cloudApi, IDataCache dataCache, IPopupService popupService, ISoundService soundService, AppTracking.IEventService eventService)
        {
            _cloudApi = cloudApi;
            _dataCache = dataCache;
            _popupService = popupService;
            _soundService = soundService;
            _eventService = eventService;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// This is for the timer in the corner of the Training page driven from the TrainingViewModel.
        /// This needs to be bound to the View so it can show up in the corner when running a Cognitive Exercise.
        /// In the XAML to show this, wrap the Corner Label in a Frame and be sure to set the BindingContext to
        /// TrainingCognitiveViewModel.
        /// In addition, change the text based on the Trivia value that is returned from the Binding Converter.
        /// </summary>
        public string TimerText
        {
            get
            {
                return timerText;
            }

            set
            {
                Set(ref timerText, value);
            }
        }

        public CurrentStats CurrentTriviaStats
        {
            get
            {
                if (currentTriviaStats == null)
                {
                    currentTriviaStats = new CurrentStats();

                    _dataCache.TerminationCode = currentTriviaStats.TerminationCode;
                }

                return currentTriviaStats;
            }
            set
            {
                currentTriviaStats = value;

                if (currentTriviaStats != null)
                {
                    _dataCache.TerminationCode = currentTriviaStats.TerminationCode;
                }
            }
        }

        #endregion Properties

        #region Events

        protected event EventHandler OverallTimerExpired;

        #endregion Events

        #region Methods

        /// <summary>
        /// This is a handler for Total Workout Timer that is running for each derived Cognitive Trivia type View Models
        /// </summary>
        /// <param name="state">The state.</param>
        protected virtual void OnTotalTimerTick(object state)
        {
            --CurrentSecondsLeft;

            TimerText = string.Format(CultureInfo.InvariantCulture, ":{0}", CurrentSecondsLeft.ToString(CultureInfo.InvariantCulture));

            if (CurrentSecondsLeft <= 0 && TotalTimer != null)
            {
                TotalTimer.Dispose();
                TotalTimer = null;

                // Play GameSound
                _soundService.PlayGameSound(GameSounds.Ding);

                // If we are doing a CUSTOM WORKOUT, signal that the overall timer has expired.
                if (_dataCache.UserTrainingSetupModel?.GameStyle is TrainingSetupGameStyle.Custom)
                {
                    OverallTimerExpired?.Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// Creates the session exercise post data.
        /// </summary>
        /// <param name="currentSecondsLeft">The current seconds left.</param>
        /// <param name="dualTaskCode">The dual task code.</param>
        /// <param name="terminationCode">The termination code.</param>
        protected BranelinSessionExercise CreateSessionExercisePostData(long currentSecondsLeft, string dualTaskCode, TerminationCode terminationCode)
        {
            var sessionExercise = new BranelinSessionExercise();

            var exercise = _dataCache.CurrentExercise;

            if (exercise == null)
            {
                return sessionExercise;
            }

            sessionExercise.BranelinSessionId = _dataCache.BranelinSessionId;
            sessionExercise.BranelinSessionPlanPartId = _dataCache.CurrentExercisePlanPart?.Id ?? Guid.Empty;
            sessionExercise.ActivityAt = DateTimeOffset.Now;

            sessionExercise.ActualDuration = (int)(exercise.AssignedTime - currentSecondsLeft);

            sessionExercise.CognitiveCode = dualTaskCode;
            sessionExercise.GameScore = _dataCache.CurrentGameScore;
            sessionExercise.IsPickForMeSelected = _dataCache.IsSurpriseMe;
            sessionExercise.IsSkipped = currentSecondsLeft > 0;
            sessionExercise.QuestionsAsked = _dataCache.CurrentGameQuestionsAsked;
            sessionExercise.TerminationCode = terminationCode;

            sessionExercise.ExerciseCode = exercise.ExerciseCode;
            var dualTask = exercise.DualTasks?.Find(x => x.DualTaskCode == dualTaskCode);

            if (dualTask != null)
            {
                sessionExercise.ChallengeLevel1 = (int?)dualTask.ChallengeLevel1;
                sessionExercise.ChallengeLevel2 = (int?)dualTask.ChallengeLevel2;
                sessionExercise.ChallengeLevel3 = (int?)dualTask.ChallengeLevel3;
            }

            return sessionExercise;
        }

        /// <summary>
        /// 1. Post Session Exercise data to the cloud api
        ///     -   Will return a set of blurbs that will be passed to the next part.
        /// 2. Add Current Dual Task to DualTaskPlayedThisSession list that's used for RESTORE purpose only.
        /// 3. Call NextSessionPart() to go to the next session part.
        /// </summary>
        protected async Task PostExerciseData(BranelinSessionExercise sessionExercise)
        {
            await _popupService.ShowActivityPopup(false, false);

            var sessionPartResponse = await _cloudApi.PostExerciseAsync(_dataCache.Token, sessionExercise);

            _dataCache.UpcomingBlurbs = sessionPartResponse?.Blurbs;
            _dataCache.UpcomingBlurbDefaultIcon = sessionPartResponse?.BlurbIcon;

            if (_dataCache.CurrentDualTask != null)
            {
                _dataCache.DualTasksPlayedThisSession.Add(_dataCache.CurrentDualTask);
            }

            await _popupService.HideActivityPopup();

            // Go to the next part of the session (i.e. exercise)
            NextSessionPart();
        }

        protected void NextSessionPart()
        {
            _dataCache.SetCurrentExerciseAttempted();
            _dataCache.CurrentExerciseIndex++;
            _dataCache.CurrentSortIndex++;
        }

        protected void PlayCorrectAnswerSound()
        {
            _soundService.PlayGameSound(GameSounds.Correct);
        }

        protected async Task PlayWrongAnswerSound()
        {
            // Will play sound and then wait for a second before proceeding
            await Task.Run(() =>
            {
                _soundService.PlayGameSound(GameSounds.Wrong);
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
            });
        }

        internal Style DetermineButtonFont()
        {
            // We need to keep the font the same, no matter the resolution of the screen. Specify static values only for Trivia Buttons, do not pull from theme
            Application.Current.Resources.TryGetValue("TriviaButton", out object value);

            return (Style)value;
        }

        internal void RandomizeAnswers(string[] buttonTextArray, Color[] buttonColors, List<string> textAndColors)
        {
            if (buttonTextArray == null || textAndColors == null || buttonColors == null)
            {
                return;
            }

            var rng = new Random();

            var randomizedOptions = textAndColors.OrderBy(x => rng.Next(4)).ToList();

            if (textAndColors.Count == 4)
            {
                var textAndColor1 = randomizedOptions[3].Split(new char[] { ',' });

                buttonTextArray[0] = textAndColor1[0];

                if (textAndColor1.Length > 1)
                {
                    buttonColors[0] = Color.FromHex(textAndColor1[1]);
                }
            }
            else
            {
                buttonTextArray[0] = null;
            }

            var textAndColor2 = randomizedOptions[0].Split(new char[] { ',' });

            buttonTextArray[1] = textAndColor2[0];

            if (textAndColor2.Length > 1)
            {
                buttonColors[1] = Color.FromHex(textAndColor2[1]);
            }

            var textAndColor3 = randomizedOptions[1].Split(new char[] { ',' });

            buttonTextArray[2] = textAndColor3[0];

            if (textAndColor3.Length > 1)
            {
                buttonColors[2] = Color.FromHex(textAndColor3[1]);
            }

            var textAndColor4 = randomizedOptions[2].Split(new char[] { ',' });

            buttonTextArray[3] = textAndColor4[0];

            if (textAndColor4.Length > 1)
            {
                buttonColors[3] = Color.FromHex(textAndColor4[1]);
            }
        }

        internal void DetermineAnswers(string buttonText, int buttonIndex, CognitiveTriviaItemModel answers, List<AnswerType> correctAnswerList, bool splitAnswer = true)
        {
            if (answers == null || correctAnswerList == null)
            {
                return;
            }

            var mostWrongExists = !string.IsNullOrEmpty(answers.AnswerMostWrong);

            string correct;
            string wrong;
            string moreWrong;
            string mostWrong = "";

            if (splitAnswer)
            {
                correct = answers.AnswerCorrect.Split(new char[] { ',' })[0];
                wrong = answers.AnswerWrong.Split(new char[] { ',' })[0];
                moreWrong = answers.AnswerMoreWrong.Split(new char[] { ',' })[0];

                if (mostWrongExists)
                {
                    mostWrong = answers.AnswerMostWrong.Split(new char[] { ',' })[0];
                }
            }
            else
            {
                correct = answers.AnswerCorrect;
                wrong = answers.AnswerWrong;
                moreWrong = answers.AnswerMoreWrong;

                if (mostWrongExists)
                {
                    mostWrong = answers.AnswerMostWrong;
                }
            }

            if (buttonText == correct)
            {
                correctAnswerList[buttonIndex] = AnswerType.Correct;
            }
            else if (buttonText == wrong)
            {
                correctAnswerList[buttonIndex] = AnswerType.Wrong;
            }
            else if (buttonText == moreWrong)
            {
                correctAnswerList[buttonIndex] = AnswerType.MoreWrong;
            }
            else if (mostWrongExists && buttonText == mostWrong)
            {
                correctAnswerList[buttonIndex] = AnswerType.MostWrong;
            }
        }

        #endregion Methods

        internal enum AnswerType
        {
            Correct,
            Wrong,
            MoreWrong,
            MostWrong,
            Right = Correct
        }
    }
}
