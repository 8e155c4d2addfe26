/*
 * Asks how likely the user is to recommend the app on a 0–10 scale, colours the current score and,
 * on submit, records the answer and routes the user by score. The question text is built once into
 * coloured spans around its "0" and "10". It uses colours that the constructor reads from
 * application resources. Submitting posts a survey record and closes the session when every
 * exercise of the training level is done. It then fires a routing event on the review sub-machine.
 * The colour update and the routing share the same cut at 9: scores below it lead to the
 * ask-to-improve step, scores of 9 or more to the thank-for-review step.
 */
using System;
using System.Linq;
using RenneDex.Models;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.ObjectModel;

using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.AppTracking;
using RenneDex.Extensions;
using RenneDex.DataAccess.Services;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.StateMachine.Feedback;
using System.Windows.Input;

namespace RenneDex.ViewModels.Feedback
{
    public class AppRatingViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Survey code placed on every answer this screen posts.
        /// </summary>
        private const string NpsScoreType = "MES_NPS_01";

        /// <summary>
        /// The backing field is static, so every instance shares one score: the first instance
        /// starts at 9, and later ones start from whatever was last set.
        /// </summary>
        private static int _promoterScore = 9;
        public int PromoterScore
        {
            get => _promoterScore;
            set => Set(ref _promoterScore, value);
        }

        private readonly Color _npsDisplayGreen;
        private readonly Color _npsDisplayYellow;
        private readonly Color _npsDisplayRed;
        private readonly RequestReviewStateMachine requestReviewStateMachine;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;

        private FormattedString _npsQuestion;

        /// <summary>
        /// Built lazily and cached. The localized text is cut at the first "0" and the first "10"
        /// after it into five spans, with 0 in red and 10 in green. For example, "Rate us from 0 to
        /// 10?" gives "Rate us from ", "0", " to ", "10" and "?".
        /// </summary>
        public FormattedString NpsQuestion
        {
            get
            {
                if(_npsQuestion == null)
                {
                    var npsQuestion = AppResources.RecommendBranelinQuestion;
                    const string lowerNumber = "0";
                    const string upperNumber = "10";
                    int firstNumberStart = npsQuestion.IndexOf(lowerNumber, StringComparison.CurrentCulture);
                    // Searching from the position of "0" ensures "10" is found after it. Both
                    // numbers must appear in that order, otherwise IndexOf returns -1 and
                    // Substring throws.
                    int secondNumberStart = npsQuestion.IndexOf(upperNumber, firstNumberStart, StringComparison.CurrentCulture);
                    _npsQuestion = new FormattedString
                    {
                        Spans = {
                        new Span{Text = npsQuestion.Substring(0, firstNumberStart), ForegroundColor = Color.Black},
                        new Span{Text = npsQuestion.Substring(firstNumberStart, lowerNumber.Length), ForegroundColor = _npsDisplayRed},
                        new Span{Text = npsQuestion.Substring(firstNumberStart + lowerNumber.Length, secondNumberStart - (firstNumberStart + lowerNumber.Length)), ForegroundColor = Color.Black},
                        new Span{Text = npsQuestion.Substring(secondNumberStart, upperNumber.Length), ForegroundColor = _npsDisplayGreen},
                        new Span{Text = npsQuestion.Substring(secondNumberStart + upperNumber.Length), ForegroundColor = Color.Black},
                        }
                    };
                }

                return _npsQuestion;
            }
        }

        /// <summary>
        /// Goldenrod is shown only until UpdateColorForCurrentScore first runs.
        /// </summary>
        private Color _currentScoreColor = Color.Goldenrod;
        public Color CurrentScoreColor
        {
            get => _currentScoreColor;
            set => Set(ref _currentScoreColor, value);
        }

        private ICommand _nextCommand;
        private bool _nextIsExecuting;

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new AsyncCommand(
                                           async () =>
                                           {
                                               // Disables the command at once so a second tap
                                               // cannot post the answer twice.
                                               _nextIsExecuting = true;
                                               if (NextCommand is AsyncCommand command)
                                               {
                                                   command.ChangeCanExecute();
                                               }
                                               try
                                               {
                                               var branelinSessionSurvey = new BranelinSessionSurvey
                                               {
                                                    ActivityAt = DateTimeOffset.Now,
                                                    BranelinSessionId = _dataCache.BranelinSessionId,
                                                    UserId = _dataCache.Me.GuidId,
                                                    SurveyCode = NpsScoreType,
                                                    Answer01 = PromoterScore
                                                };
                                               await _cloudApi.PostSurveyAsync(_dataCache.Token, branelinSessionSurvey);
                                               // With 5 exercises, a current index of 5 means all
                                               // are done and the session is closed. If the user,
                                               // level or list is null, the comparison with null is
                                               // false and the session stays open.
                                               if (_dataCache.CurrentExerciseIndex >= _dataCache.Me?.RtTrainingLevel?.Exercises?.Count)
                                               {
                                                   await HttpServiceUtils.CloseCurrentSession(_cloudApi);
                                               }
                                               // A score of 8 fires AskImprove, while 9 or 10 fires
                                               // ThankForReview, matching the yellow and green
                                               // bands of the colour update.
                                               if (PromoterScore < 9)
                                               {
                                                   await requestReviewStateMachine.SubMachineStates.Fire(
                                                       RequestReviewStateMachine.RequestReviewEvent.AskImprove).ConfigureAwait(true);
                                               }
                                               else
                                               {
                                                   await requestReviewStateMachine.SubMachineStates.Fire(
                                                       RequestReviewStateMachine.RequestReviewEvent.ThankForReview).ConfigureAwait(true);
                                               }
                                               }
                                               finally
                                               {
                                               // Re-enables the command once the routing event
                                               // has completed or any step has failed.
                                               _nextIsExecuting = false;
                                               if (NextCommand is AsyncCommand newCommand)
                                               {
                                                   newCommand.ChangeCanExecute();
                                               }
                                               }
                                           },
                                           () => !_nextIsExecuting, ex => System.Diagnostics.Debug.WriteLine(ex), false, false));


        public AppRatingViewModel(RequestReviewStateMachine stateMachine, BranelinCloudAPI branelinCloudApi, IDataCache dataCache, IEventService eventService)
        {
            if (stateMachine != null)
            {
                requestReviewStateMachine = stateMachine;
            }
            _dataCache = dataCache;
            _cloudApi = branelinCloudApi;
            _eventService = eventService;
            _npsDisplayGreen = (Color)Application.Current.Resources["branelin_green"];
            _npsDisplayYellow = (Color)Application.Current.Resources["nps_score_yellow"];
            _npsDisplayRed = (Color)Application.Current.Resources["nps_score_red"];
        }

        /// <summary>
        /// Maps 0–6 to red, 7–8 to yellow and 9–10 to green. The view must call it after each score
        /// change, because setting PromoterScore does not update the colour.
        /// </summary>
        public void UpdateColorForCurrentScore()
        {
            if (PromoterScore < 7)
            {
                CurrentScoreColor = _npsDisplayRed;
            }
            else if (PromoterScore < 9)
            {
                CurrentScoreColor = _npsDisplayYellow;
            }
            else
            {
                CurrentScoreColor = _npsDisplayGreen;
            }
        }

        #region IDisposable Support.
        public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }

        /// <summary>
        /// Nothing is released here. Overrides can extend this hook.
        /// </summary>
        protected virtual void Dispose (bool disposing) 
        {
        }
        #endregion
    }
}
