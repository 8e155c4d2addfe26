/*
 * Drives a no-connection screen through three states. RefreshView sets each state's texts, button
 * labels and visibility flags. Both buttons quit the app, except the first button in DuringSave,
 * which switches to Waiting and starts two timers: one advances the progress gauge every second on
 * the main thread, and the other pings the server every four seconds. The first successful ping
 * disposes both timers, pops the page and completes the task that Continue returns. ProgressBar
 * must be assigned before Waiting is entered, because RefreshView initialises it at that point.
 */
using System;
using System.Threading;
using RenneDex.Controls;
using System.Windows.Input;
using Xamarin.Forms;
using RenneDex.Services;
using System.Threading.Tasks;
using RenneDex.DeviceInterface;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.Extensions;
using ProgressBar = RenneDex.Controls.ProgressBar;


namespace RenneDex.ViewModels
{
    public class InternetConnectionViewModel : ViewModel, IDisposable
    {
        public string Text
        {
            get => _text;
            set => Set(ref _text, value);
        }
        /// <summary>
        /// Plain auto-property with no change notification; RefreshView and OnTimer call into it
        /// directly rather than binding to it.
        /// </summary>
        public ProgressBar ProgressBar
        {
            get;
            set;
        }

        public string Text2
        {
            get => _text2;
            set => Set(ref _text2, value);
        }

        public string CTA1_Text
        {
            get => _cta1_text;
            set => Set(ref _cta1_text, value);
        }

        public string CTA2_Text
        {
            get => _cta2_text;
            set => Set(ref _cta2_text, value);
        }
        
        public bool ShowText2
        {
            get => showText2;
            set => Set(ref showText2, value);
        }

        public bool ShowProgressBar
        {
            get => showProgressBar;
            set => Set(ref showProgressBar, value);
        }
        
        public bool ShowCTA2
        {
            get => showCTA2;
            set => Set(ref showCTA2, value);
        }
        
        public ICommand CTA1_Command { get; }
        public ICommand CTA2_Command { get; }

        /// <summary>
        /// The result depends on the current state: AtStartup and Waiting quit, and DuringSave
        /// starts waiting. Executing stays raised while this runs, so both commands report that
        /// they cannot execute.
        /// </summary>
        private void ExecuteCta1Command()
        {
            Executing = true;
            switch (_currentState)
            {
                case LocalState.AtStartup:
                    DependencyService.Get<IQuitService>().QuitApp();
                    break; 
                case LocalState.DuringSave:
                    SetState(LocalState.Waiting);
                    
                    // The gauge restarts from empty with a first step to 0.1. Both timers have a
                    // due time of 0, so the first draw and the first ping happen at once rather
                    // than after one period.
                    _startingProgress = 0;
                    _currentProgress = 0.1f;
                    _timer = new System.Threading.Timer(OnTimer, null, 0, 1000);
                    _pingTimer = new System.Threading.Timer(OnPingTimer, null, 0, 4000);
                    
                    break;
                case LocalState.Waiting:
                    DependencyService.Get<IQuitService>().QuitApp();
                    break;    
            }

            Executing = false;
        }

        private void ExecuteCta2Command()
        {
            Executing = true;

            DependencyService.Get<IQuitService>().QuitApp();

            Executing = false;
        }

        /// <summary>
        /// The setter re-queries both commands, whose CanExecute predicates read _executing, so
        /// bound buttons are disabled while a handler runs.
        /// </summary>
        private bool Executing
        {
            set
            {
                _executing = value;
                (CTA1_Command as Command)?.ChangeCanExecute();
                (CTA2_Command as Command)?.ChangeCanExecute();
            }
            get => _executing;
        }
        
        public enum LocalState
        {
           AtStartup,
           DuringSave,
           Waiting
        }

        private LocalState _currentState;
        /// <summary>
        /// Completed only from OnPingTimer once the server answers; Continue awaits it.
        /// </summary>
        private readonly TaskCompletionSource<int> _taskCompletion;
        private string _text;
        private string _text2;
        private string _cta1_text;
        private string _cta2_text;
        private bool showText2;
        private bool showProgressBar;
        private bool showCTA2;
        private System.Threading.Timer _timer;
        private System.Threading.Timer _pingTimer;
        /// <summary>
        /// Start and end of the next gauge segment, as fractions capped at 0.99.
        /// </summary>
        private float _startingProgress;
        private float _currentProgress;
        private bool _executing;
        private int _pingSucceeded;

        private readonly BranelinCloudAPI _cloudApi;
        
        public InternetConnectionViewModel(BranelinCloudAPI branelinCloudApi)
        {
            _cloudApi = branelinCloudApi;
            _taskCompletion = new TaskCompletionSource<int>();
            
            // Both commands share the same predicate, so they are always enabled and disabled
            // together.
            CTA1_Command = new Command(ExecuteCta1Command, () => !_executing);
            CTA2_Command = new Command(ExecuteCta2Command, () => !_executing);
        }

        /// <summary>
        /// Every state change goes through here, so the bound texts and flags match _currentState.
        /// </summary>
        public void SetState(LocalState state)
        {
            _currentState = state;
            RefreshView();
        }
        /// <summary>
        /// Returns 0 once the server is reachable again; if no ping ever succeeds, the task never
        /// completes.
        /// </summary>
        public async Task<int> Continue()
        {
            return await _taskCompletion.Task;
        }

        private void RefreshView()
        {
            switch (_currentState)
            {
               case LocalState.AtStartup:
                   Text = AppResources.NoInternet_AtStartup;
                   CTA1_Text = AppResources.NoInternet_AtStartup_CTA;
                   ShowProgressBar = false;
                   ShowText2 = false;
                   ShowCTA2 = false;
                    break;     
               // CTA2_Text is set only here and Text2 only in Waiting; in other states the old
               // values remain but are hidden by ShowCTA2 and ShowText2.
               case LocalState.DuringSave:
                   Text = AppResources.NoInternet_DuringSave;
                   CTA1_Text = AppResources.NoInternet_DuringSave_CTA;
                   CTA2_Text = AppResources.NoInternet_DuringSave_CTA2;
                   ShowProgressBar = false;
                   ShowText2 = false;
                   ShowCTA2 = true;
                    break;   
               case LocalState.Waiting:
                   Text = AppResources.NoInternet_Waiting;
                   Text2 = AppResources.NoInternet_Waiting_2;
                   CTA1_Text = AppResources.NoInternet_Waiting_CTA;
                   // Re-initialised on each entry to Waiting, before the gauge timer starts
                   // drawing into it.
                   ProgressBar.Init(new ProgressBar.ProgressBarData()
                   {
                       BackgroundColor = "#FFF5F5F5",
                       ProgressColor = "#FF0C6A69",
                       RoundProgressBar = true,
                       Width = 20,
                       LevelColor = null,
                       TextColor = null
                   });
                   ShowProgressBar = true;
                   ShowText2 = true;
                   ShowCTA2 = false;
                   break;
            }
        }


        /// <summary>
        /// Runs on a timer thread, so drawing and the progress update are marshalled to the main
        /// thread. Trace: starting from 0 and 0.1, each tick draws one 0.1 step (0 to 0.1, then 0.1
        /// to 0.2, and so on). Once the end is clamped to 0.99, that last segment is drawn, the
        /// start becomes 0.99, and both values reset to 0 and 0.1, so the gauge refills in about
        /// ten ticks.
        /// </summary>
        private void OnTimer(object state)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressBar.DrawGauge(20, 0, 0, _startingProgress, _currentProgress);
                _startingProgress = _currentProgress;
                _currentProgress = (_currentProgress + 0.1f) >= 0.99f ? 0.99f : _currentProgress + 0.1f;
                if (_startingProgress >= 0.99f)
                {
                    _startingProgress = 0;
                    _currentProgress = 0.1f;
                }

            });
            
        }
        
        /// <summary>
        /// async void because a System.Threading.Timer callback returns void. On success both
        /// timers are stopped before navigating; TrySetResult is used so a repeated completion does
        /// not throw.
        /// </summary>
        private async void OnPingTimer(object state)
        {
            if (await _cloudApi.PingServer() && Interlocked.Exchange(ref _pingSucceeded, 1) == 0)
            {
                _pingTimer?.Dispose();
                _pingTimer = null;

                _timer?.Dispose();
                _timer = null;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The page is popped before the result is set, so code awaiting Continue
                    // resumes after the screen is gone.
                    await AutoFacResolver.Resolve<App>().MainPage.Navigation.PopAsync();
                    _taskCompletion.TrySetResult(0);
                });
            }
        }


        #region IDisposable Support

        /// <summary>
        /// Dispose(false) releases nothing here, so the timers stop only through this call or a
        /// successful ping.
        /// </summary>
        public void Dispose()
        {

            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer?.Dispose();
                _timer = null;

                _pingTimer?.Dispose();
                _pingTimer = null;
            }
        }

        #endregion
    }
}
