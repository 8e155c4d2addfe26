/*
 * View model for the final congratulations screen. Constructing it logs a screen-view event. Its
 * command, once ExecuteNext is true, advances the onboarding sub-state machine, posts a cloud
 * checkpoint and tracks the tap. SubMachineStates must be assigned before the command runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RenneDex.ViewModels.Registration
{
    using Appccelerate.StateMachine;

    using Services;

    using DataAccess.Services;

    using BranelinShared;

    using Xamarin.Essentials;
    using Xamarin.CommunityToolkit.ObjectModel;

    using static BranelinShared.NTAStateEnums;

    using AppTracking;

    public class FinalCongratsViewModel : ViewModel, IDisposable
    {
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;

        public IAsyncStateMachine<IComparable, IComparable> SubMachineStates { get; set; }

        private bool executeNext;
        public bool ExecuteNext
        {
            get => executeNext;
            set
            {
                // Re-queries the command's CanExecute so the bound button follows the flag; if
                // NextCommand is not an AsyncCommand the refresh is skipped.
                Set(ref executeNext, value);
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }
        public ICommand NextCommand { get; private set; }

        private async Task ExecuteNextCommandAsync()
        {
            // Disables the button before the awaited work; nothing here sets it back to true.
            ExecuteNext = false;

            // The checkpoint and tracking run only after this transition completes without
            // throwing.
            await SubMachineStates.Fire(StateEvent.NextState).ConfigureAwait(true);

            var app = AutoFacResolver.Resolve<App>();

            var anonymousId = app.AnonymousId;

            // If Me is null, a null user id is sent alongside the anonymous id.
            await _cloudApi.PostInAppCheckpointAsync(_dataCache.Me?.Id, "RenneDex Next Button", anonymousId).ConfigureAwait(true);

            _eventService.TrackEvent("app_link_tapped",
            new Dictionary<string, object>
            {
                { "screen", "final congrats screen" },
                { "type", "button" },
                { "purpose", "advance to next screen" },
                { "label", "Begin my training" }
            });
        }

        public FinalCongratsViewModel(BranelinCloudAPI branelinCloudApi, IDataCache dataCache, IEventService eventService)
        {
            _cloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _eventService = eventService;
            // The predicate reads executeNext, which starts false, so the button stays disabled
            // until ExecuteNext is set; a second tap cannot start another run while one is in
            // flight.
            NextCommand = new AsyncCommand(ExecuteNextCommandAsync, () => executeNext, allowsMultipleExecutions: false);
            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object> { { "name", "onboarding - final congrats screen" } });
        }

        #region Dispose Pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion Dispose Pattern
    }
}
