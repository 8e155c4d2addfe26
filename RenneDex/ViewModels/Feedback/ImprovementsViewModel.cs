/*
 * Collects a free-text improvement suggestion, posts it to the cloud API with the cached token,
 * and then advances the request-review state machine to its thank-you step. A separate skip
 * command advances the machine with the generic NextState event and sends nothing. Each time the
 * toolkit re-queries the Next command, its can-execute check reads a busy flag together with the
 * current feedback text.
 */
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine.Feedback;

namespace RenneDex.ViewModels.Feedback
{
    public class ImprovementsViewModel : ViewModel, IDisposable
    {
        readonly RequestReviewStateMachine? requestReviewStateMachine;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;

        public ImprovementsViewModel(RequestReviewStateMachine stateMachine,
            BranelinCloudAPI branelinCloudApi,
            IDataCache dataCache,
            IEventService eventService)
        {
            // The state machine is stored only when it is non-null; otherwise the field stays
            // null.
            if (stateMachine is not null)
            {
                requestReviewStateMachine = stateMachine;
            }

            _cloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _eventService = eventService;
        }

        private bool _submitEnabled;
        public bool SubmitEnabled
        {
            get => _submitEnabled;
            set => Set(ref _submitEnabled, value);
        }

        private string? _userFeedback;
        public string? UserFeedback
        {
            get => _userFeedback;
            set
            {
                Set(ref _userFeedback, value);
                (_nextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// True while the Next command body runs, so its can-execute predicate returns false and a
        /// second tap cannot start another submission.
        /// </summary>
        private bool _nextIsExecuting;

        private ICommand? _nextCommand;
        public ICommand NextCommand
        {
            get
            {
                // Built once and cached in the field, so the body can call ChangeCanExecute on
                // this same instance. It can execute only when idle and UserFeedback contains a
                // non-whitespace character; for example, "   " keeps it disabled.
                return _nextCommand ??= new AsyncCommand(async () =>
                {
                    _nextIsExecuting = true;

                    (_nextCommand as AsyncCommand)?.ChangeCanExecute();

                    try
                    {
                        _cloudApi.PostUserFeedback(UserFeedback, _dataCache.Token);

                        // ThankForFeedback is a specific event, unlike the generic NextState that
                        // SkipCommand fires.
                        await requestReviewStateMachine.SubMachineStates.Fire(RequestReviewStateMachine.RequestReviewEvent.ThankForFeedback);
                    }
                    finally
                    {
                        _nextIsExecuting = false;

                        (_nextCommand as AsyncCommand)?.ChangeCanExecute();
                    }
                }, () => !_nextIsExecuting && !string.IsNullOrWhiteSpace(UserFeedback));
            }
        }
        /// <summary>
        /// Every read of this property returns a new command. It has no can-execute condition and
        /// never posts feedback.
        /// </summary>
        public ICommand SkipCommand => new AsyncCommand(async () =>
        {
            await requestReviewStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        });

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
