/*
 * Backs a page that offers a second training session on the same day, with header and body text
 * supplied through InitText. Both commands share the private Executing flag as their can-execute
 * test. The train command logs a tap and may reload the user data behind an activity popup. It
 * then pops this page and advances the home screen state machine. The done command logs a tap and
 * pops the page.
 */
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Training.MultiDayTraining
{
    public class MultiDayLearnMoreViewModel : ViewModel
    {
        readonly IDataCache _dataCache;
        readonly IPopupService _popupService;
        readonly IEventService _eventService;

        /// <summary>
        /// Backing field for Executing, read by both commands' can-execute lambdas.
        /// </summary>
        bool _executing;

        string _header;
        public string Header { get => _header; set => Set(ref _header, value); }

        string _body;
        public string Body { get => _body; set => Set(ref _body, value); }

        /// <summary>
        /// Private and written without Set; the setter only makes both commands re-query whether
        /// they can execute.
        /// </summary>
        bool Executing
        {
            get => _executing;
            set
            {
                _executing = value;
                (MultiDayTrainCommand as AsyncCommand)?.ChangeCanExecute();
                (MultiDayDoneCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        public ICommand MultiDayTrainCommand { get; }
        public ICommand MultiDayDoneCommand { get; }

        async Task ExecuteMultiDayTrainCommandAsync()
        {
            Executing = true;

            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "2 per day info",
                ["type"] = "button",
                ["purpose"] = "start second session",
                ["label"] = "train a second time today"
            });


            // if we don't have a microeval cached or a training level, we need to ensure we query for it
            if (_dataCache.Me?.RtTrainingLevel == null || _dataCache.BranelinSessionId == default)
            {
                // The activity popup surrounds only the refresh, so it appears only when the
                // cached data is incomplete.
                await _popupService.ShowActivityPopup();

                await HttpServiceUtils.GetMe(_dataCache.Token);

                // The micro-eval is requested only when the refreshed training level lists an
                // exercise with this code; the == true comparison treats a null anywhere in the
                // chain as false.
                if (_dataCache.Me?.RtTrainingLevel?.Exercises?.Any(x => x.ExerciseCode == "MES_005") == true)
                {
                    await HttpServiceUtils.GetMicroEval();
                }

                await _popupService.HideActivityPopup();
            }

            // This page is popped before the state machine advances, so the next state starts from
            // the page underneath.
            await Application.Current.MainPage.Navigation.PopAsync();

            await AutoFacResolver.Resolve<HomeScreenStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

            Executing = false;
        }

        async Task ExecuteMultiDayDoneCommandAsync()
        {
            Executing = true;

            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "2 per day info",
                ["type"] = "button",
                ["purpose"] = "abandon second session",
                ["label"] = "go back to the home screen"
            });

            await Application.Current.MainPage.Navigation.PopAsync();

            Executing = false;
        }

        public MultiDayLearnMoreViewModel(IDataCache dataCache,
            IPopupService popupService,
            IEventService eventService)
        {
            _dataCache = dataCache;
            _popupService = popupService;
            _eventService = eventService;

            // Both commands are disabled while either one is running.
            MultiDayTrainCommand = new AsyncCommand(ExecuteMultiDayTrainCommandAsync, () => !Executing);
            MultiDayDoneCommand = new AsyncCommand(ExecuteMultiDayDoneCommandAsync, () => !Executing);
        }

        /// <summary>
        /// Sets the displayed text; the caller passes it in after the view model is created.
        /// </summary>
        public void InitText(string header, string body)
        {
            Header = header;
            Body = body;
        }
    }
}
