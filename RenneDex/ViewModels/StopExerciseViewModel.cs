/*
 * Backs the stop screen's four choices: stop for today, stop for now, restart and next. Each
 * command first adds the current dual task to the session's played list, then drives a state
 * machine and logs an "app_link_tapped" event with screen, type, purpose and label. The two stop
 * choices ask for confirmation. On the first training day, confirming clears the token, marks the
 * user logged out and reverts the main machine. SetStateMachineStates must run before Stop,
 * Restart or Next, because it sets the machine those commands fire on and renders the information
 * text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Appccelerate.StateMachine;
using Markdig;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels
{
    public class StopExerciseViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Set only by SetStateMachineStates; until then, the commands that fire on it have nothing
        /// to fire.
        /// </summary>
        private IAsyncStateMachine<IComparable, IComparable> _subMachineStates;
        private readonly IDataCache _dataCache;
        private readonly IDebugService _debugService;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;

        private string _information;
        private CurrentStats currentTriviaStats;

        public StopExerciseViewModel(IDataCache dataCache, IDebugService debugService, IEventService eventService, IPopupService popupService)
        {
            _dataCache = dataCache;
            _debugService = debugService;
            _eventService = eventService;
            _popupService = popupService;
        }

        /// <summary>
        /// The task is recorded as played before the popup, so cancelling still records it. The
        /// tracking event is logged whether or not the user confirms.
        /// </summary>
        public ICommand StopForNowCommand => new AsyncCommand(async () =>
        {
            _dataCache.DualTasksPlayedThisSession.Add(_dataCache.CurrentDualTask);

            if (await _popupService.DisplayMessage(AppResources.StopExercise_StopAreYouSureTitle, AppResources.StopExercise_StopTodayAreYouSure, AppResources.StopExercise_AreYouSureYes, AppResources.StopExercise_AreYouSureNo))
            {
                // Resolved before the branch but used only when it is not the first training day,
                // to step the main machine back a state.
                var machine = AutoFacResolver.Resolve<BranelinStateMachine>();

                //set flag
                if (_dataCache.FirstDayOfTraining)
                {
                    _dataCache.Token = null;
                    _dataCache.LoggedOut = true;
                    AutoFacResolver.Resolve<BranelinStateMachine>().RevertStateMachine();
                }
                else
                {
                    await machine.Branelin.Fire(NTAStateEnums.StateEvent.PreviousState);
                }
            }
            
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
            {
                {"screen", "stop exercise" }, {"type", "button" }, {"purpose", "pause training until later" }, {"label", "stop for now" }
            });
        });

        /// <summary>
        /// Same confirmation flow as StopForNowCommand, except that after the first day it fires
        /// NextStateMachine on the sub-machine instead of going back on the main machine.
        /// </summary>
        public ICommand StopCommand => new AsyncCommand(async () =>
        {
            _dataCache.DualTasksPlayedThisSession.Add(_dataCache.CurrentDualTask);

            if (await _popupService.DisplayMessage(AppResources.StopExercise_StopAreYouSureTitle, AppResources.StopExercise_StopTodayAreYouSure, AppResources.StopExercise_AreYouSureYes, AppResources.StopExercise_AreYouSureNo))
            {
                if (_dataCache.FirstDayOfTraining)
                {
                    _dataCache.Token = null;
                    _dataCache.LoggedOut = true;
                    AutoFacResolver.Resolve<BranelinStateMachine>().RevertStateMachine();
                }
                else
                {
                    await _subMachineStates.Fire(NTAStateEnums.StateEvent.NextStateMachine);
                }
            }
            
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
            {
                {"screen", "stop exercise" }, {"type", "button" }, {"purpose", "stop training for the day" }, {"label", "stop for today" }
            });
        });

        /// <summary>
        /// Asks for no confirmation. It first moves the category machine back a state, then moves
        /// the sub-machine back, in that order.
        /// </summary>
        public ICommand RestartCommand => new AsyncCommand(async () =>
        {
            _dataCache.DualTasksPlayedThisSession.Add(_dataCache.CurrentDualTask);

            var machine = AutoFacResolver.Resolve<CategoryStateMachine>();
                await machine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);

            _debugService.TrackEvent("RestartedExercise");
            await _subMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState);
            
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
            {
                {"screen", "stop exercise" }, {"type", "button" }, {"purpose", "restart exercise from beginning" }, {"label", "restart exercise" }
            });
        });

        /// <summary>
        /// Asks for no confirmation and simply advances the sub-machine to the next exercise.
        /// </summary>
        public ICommand NextCommand => new AsyncCommand(async () =>
        {
            _dataCache.DualTasksPlayedThisSession.Add(_dataCache.CurrentDualTask);

            await _subMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>()
            {
                {"screen", "stop exercise" }, {"type", "button" }, {"purpose", "go to next exercise in plan" }, {"label", "go to next exercise" }
            });
        });
        
        public string Information
        {
            get => _information;
            set => Set(ref _information, value);
        }

        public string StopButtonText => AppResources.StopExercise_StopButton;
        public string StopForNowButtonText => AppResources.StopExercise_StopForNowButton;
        public string RestartButtonText => AppResources.StopExercise_RestartButton;
        public string NextButtonText => AppResources.StopExercise_NextButton;

        /// <summary>
        /// The first read creates a default CurrentStats and copies its termination code into the
        /// cache. Setting a non-null value also copies its code, and setting null leaves the cache
        /// unchanged until the next read creates a fresh instance.
        /// </summary>
        public CurrentStats CurrentTriviaStats
        {
            get {
                if (currentTriviaStats == null)
                {
                    currentTriviaStats = new CurrentStats();

                    _dataCache.TerminationCode = currentTriviaStats.TerminationCode;
                }
                return currentTriviaStats;
            }

            set {
                currentTriviaStats = value;
                if (currentTriviaStats != null)
                {
                    _dataCache.TerminationCode = currentTriviaStats.TerminationCode;
                }
            }
        }

        /// <summary>
        /// A null machine falls back to the main Branelin machine. An AbortedMotionDetected
        /// termination code selects the movement text, and any other code selects the normal text.
        /// </summary>
        public void SetStateMachineStates(IAsyncStateMachine<IComparable, IComparable> states, string gameBeingPlayed = "")
        {
            _subMachineStates = states ?? AutoFacResolver.Resolve<BranelinStateMachine>().Branelin;

            var information = CurrentTriviaStats.TerminationCode == TerminationCode.AbortedMotionDetected ? AppResources.StopExercise_MovementText : AppResources.StopExercise_NormalText;

            // The pipeline keeps precise source positions and enables the default emphasis extras
            // before the Markdown is converted to HTML for Information.
            var pipeline = new MarkdownPipelineBuilder()
                .UsePreciseSourceLocation()
                .UseEmphasisExtras(Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Default)
                .Build();


            Information = Markdown.ToHtml(information, pipeline);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            
        }
    }
}
