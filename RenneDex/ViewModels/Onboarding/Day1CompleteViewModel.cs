/*
 * Drives the screen shown once the day's introductory training is finished, where the user either
 * stops for the day or starts a full session. The done path fires the Done event on the category
 * state machine. The full-session path closes the current cloud session as Quit and requests a new
 * one. If the new session is usable, it loads that session into the shared data cache and advances
 * the state machine. Otherwise it shows an error and falls back to Done. Both commands share the
 * Executing flag, so while either one runs, both are disabled.
 */
using RenneDex.AppTracking;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Onboarding
{
	public class Day1CompleteViewModel : ViewModel
	{
        bool _executing;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;

        public bool Executing
        {
            get => _executing;
            set
            {
                // Re-evaluating both commands here is what greys out both buttons while either
                // handler is awaiting; the null-conditional casts mean a command that is not an
                // AsyncCommand is simply skipped.
                Set(ref _executing, value);
                (DoneCommand as AsyncCommand)?.ChangeCanExecute();
                (FullSessionCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public ICommand DoneCommand { get; set; }
        public ICommand FullSessionCommand { get; set; }

        public Day1CompleteViewModel(BranelinCloudAPI branelinCloudApi, IDataCache dataCache, IEventService eventService, IPopupService popupService)
        {
            _cloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _popupService = popupService;
            _eventService = eventService;
            // Both commands use the same predicate, so a tap on one blocks the other until
            // Executing drops back to false.
            DoneCommand = new AsyncCommand(ExecuteDoneCommandAsync, _ => !Executing);
            FullSessionCommand = new AsyncCommand(ExecuteFullSessionCommandAsync, _ => !Executing);
            // The screen-view event is tracked once for each view model instance, at construction,
            // and not each time the page appears.
            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>
            {
                { "name", "training intro complete" }
            });
        }

        private async Task ExecuteDoneCommandAsync()
        {
            Executing = true;
            // The state machine is resolved from the container at call time rather than injected
            // through the constructor.
            await AutoFacResolver.Resolve<CategoryStateMachine>()
               .SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Done);
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                { "screen", "training intro complete" },
                { "type", "button" },
                { "purpose", "end onboarding" },
                { "label", "I'm done for today" },
            });
            Executing = false;
        }

        private async Task ExecuteFullSessionCommandAsync()
        {
            Executing = true;
            await _popupService.ShowActivityPopup(false, false);
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                { "screen", "training intro complete" },
                { "type", "button" },
                { "purpose", "train more" },
                { "label", "let's train again" }
            });
            var categoryStateMachine = AutoFacResolver.Resolve<CategoryStateMachine>();
            // The running session is closed with the Quit disposition before a session is
            // requested, so both calls use the same cached token in that order.
            await _cloudApi.CloseBranelinSessionAsync(_dataCache.Token, ClosureDisposition.Quit);
            var branelinSession = await _cloudApi.GetBranelinSessionAsync(_dataCache.Token, ReflectionStuff.SoftwareVersion());

            // A session counts as usable only if it has a training plan and no closure
            // disposition; a null session fails the null-conditional and takes the error branch.
            if (branelinSession?.TrainingPlan != null && !branelinSession.ClosureDisposition.HasValue)
            {
                _dataCache.Me.LatestTraining = DateTimeOffset.Now;
                // Both indices are reset to zero so the new session starts at its first exercise.
                _dataCache.CurrentExerciseIndex = 0;
                _dataCache.CurrentSortIndex = 0;
                _dataCache.Me.RtTrainingLevel = branelinSession.TrainingPlan;
                _dataCache.BranelinSessionId = branelinSession.SessionId;
                _dataCache.BranelinSessionPlanParts = branelinSession.PlanParts;
                _dataCache.UpcomingBlurbs = branelinSession.PreTrainingBlurbs;
                await HttpServiceUtils.GetMicroEval();
                // NextState is fired only after the cache is filled and the micro evaluation has
                // been awaited, so the next state sees the new session.
                await categoryStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
            else
            {
                await _popupService.DisplayMessage("Oops", "There was an error getting your training session.");
                await categoryStateMachine.SubMachineStates.Fire(CategoryStateMachine.CategoryStateEvent.Done);
            }
            // The popup is hidden and Executing is cleared on both branches.
            await _popupService.HideActivityPopup();
            Executing = false;
        }
    }
}
