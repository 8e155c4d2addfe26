/*
 * Runs a three-screen onboarding walkthrough whose current screen is held in _currentViewPhase
 * (Intro, then Page1, then Done). InitAsync draws whichever phase is current: it sets the progress
 * texts, header, body, button text and SVG, records one analytics event per screen, and calls
 * view-supplied callbacks for the title, back button and close button. The continue command moves
 * the phase forward and calls InitAsync again. On Done it pushes a blank background page and fires
 * PreviousState on the intro state machine. Back moves the phase one step down. The view must set
 * StepsInfo and SvgControl before InitAsync runs, because each case uses them without a null
 * check.
 */
namespace RenneDex.ViewModels.Onboarding.HowItWorks
{
    using RenneDex.AppTracking;
    using RenneDex.Services;
    using RenneDex.StateMachine;
    using RenneDex.Strings;
    using RenneDex.Views;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class HowItWorksViewModel : ViewModel
    {
        private ViewPhase _currentViewPhase;
        private readonly IEventService _eventService;
        private readonly IPopupService _popupService;
        /// <summary>
        /// One flag per screen: index 0 is Intro, 1 is Page1 and 2 is Done. A screen reached again
        /// through Back or Continue does not send a second view event for this instance.
        /// </summary>
        private bool[] _eventsTracked = new bool[3];

        public HowItWorksViewModel(IEventService eventService, IPopupService popupService)
        {
            _eventService = eventService;
            _popupService = popupService;
            _currentViewPhase = ViewPhase.Intro;

            ContinueCommand = new Command(ExecuteContinueCommandAsync, () => { return !Executing; });
        }
        
        #region INIT
        /// <summary>
        /// The default Undefined keeps the current phase. Continue and Back change
        /// _currentViewPhase first and then call this to redraw. A caller can pass a phase to start
        /// somewhere other than Intro.
        /// </summary>
        public async Task InitAsync(ViewPhase phaseToStart = ViewPhase.Undefined)
        {
            await _popupService.ShowActivityPopup(false);

            if (phaseToStart != ViewPhase.Undefined)
            {
                _currentViewPhase = phaseToStart;
            }

            ProgressStepTitle = AppResources.HowItWorks_ProgressText1;
            ProgressStepOfTitle = AppResources.HowItWorks_ProgressText2;

            switch (_currentViewPhase)
            {
                case ViewPhase.Intro:
                    StepsInfo.IsVisible = true;
                    ProgressCount = "1";
                    ProgressTotal = "2";
                    SvgControl.IsVisible = true;
                    SVGServices.LoadImageFromFile(SvgControl, "RenneDex.Graphics.HowItWorks.svg", Color.White);
                    HeaderText = AppResources.HowItWorks_Page1_Header;
                    BodyText = AppResources.HowItWorks_Page1_Body;
                    ButtonText = AppResources.HowItWorks_Page1_Button;
                    // Example: Intro, then Page1, then Back to Intro tracks "how branelin works"
                    // only on the first visit.
                    if (_eventsTracked[0] == false) 
                    { 
                        _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object> { { "screen", "how branelin works" } }); 
                        _eventsTracked[0] = true;
                    }
                    SetPageTitle?.Invoke(AppResources.IntroToBranelin_HowItWorks_Title);
                    ToggleBackButton?.Invoke(false);
                    ToggleCloseButton?.Invoke(true);
                    break;
                case ViewPhase.Page1:
                    StepsInfo.IsVisible = true;
                    ProgressCount = "2";
                    ProgressTotal = "2";
                    SvgControl.IsVisible = false;
                    HeaderText = AppResources.HowItWorks_Page2_Header;
                    BodyText = AppResources.HowItWorks_Page2_Body;
                    ButtonText = AppResources.HowItWorks_Page2_Button;
                    if (_eventsTracked[1] == false) { _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object> { { "screen", "what a training session looks like" } }); _eventsTracked[1] = true; }
                    SetPageTitle?.Invoke(AppResources.IntroToBranelin_HowItWorks_Title);
                    ToggleBackButton?.Invoke(true);
                    ToggleCloseButton?.Invoke(true);
                    break;

                case ViewPhase.Done:
                    // Progress values left from Page1 ("2" of "2") are not reset here; hiding the
                    // layout keeps them out of view.
                    StepsInfo.IsVisible = false;                    
                    SvgControl.IsVisible = true;
                    SVGServices.LoadImageFromFile(SvgControl, "RenneDex.Graphics.congrats.svg", Color.White);
                    HeaderText = AppResources.HowItWorks_Page3_Header;
                    BodyText = AppResources.HowItWorks_Page3_Body;
                    ButtonText = AppResources.HowItWorks_Page3_Button;
                    if (_eventsTracked[2] == false) { _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object> { { "screen", "how it works that's it" } }); _eventsTracked[2] = true; }
                    // An empty title clears the one shown for the earlier screens.
                    SetPageTitle?.Invoke(string.Empty);
                    ToggleBackButton?.Invoke(false);
                    ToggleCloseButton?.Invoke(false);
                    break;                                
            }

            await _popupService.HideActivityPopup();
        }

        /// <summary>
        /// The view assigns these callbacks; each call is null-conditional, so an unassigned one is
        /// simply skipped.
        /// </summary>
        public Action<string> SetPageTitle = null;
        public Action<bool> ToggleBackButton = null;
        public Action<bool> ToggleCloseButton = null;

        private string _progressCount;
        private string _progressStepTitle;
        private string _progressStepOfTitle;
        private string _progressTotal;

        public StackLayout StepsInfo {get;set;}
        /// <summary>
        /// ProgressBarCount is computed from this string, so its change is raised here as well.
        /// </summary>
        public string ProgressCount { get => _progressCount; set { Set(ref _progressCount, value); NotifyPropertyChanged(nameof(ProgressBarCount)); } }
        public string ProgressStepTitle { get => _progressStepTitle; set => Set(ref _progressStepTitle, value); }
        public string ProgressStepOfTitle { get => _progressStepOfTitle; set => Set(ref _progressStepOfTitle, value); }
        /// <summary>
        /// Parses the stored string, so "2" gives 2 and null gives 0. A non-numeric string would
        /// make int.Parse throw FormatException.
        /// </summary>
        public int ProgressBarCount
        {
            get
            {
                if (_progressCount != null)
                {
                    return int.Parse(_progressCount);
                }
                else
                {
                    return 0;
                }
            }
        }

        public int ProgressBarTotal
        {
            get
            {
                if (_progressTotal != null)
                {
                    return int.Parse(_progressTotal);
                }
                else
                {
                    return 0;
                }
            }
        }
        public string ProgressTotal { get => _progressTotal; set { Set(ref _progressTotal, value); NotifyPropertyChanged(nameof(ProgressBarTotal)); } }
        public Controls.SVGControl SvgControl { get; set; }
   
        private string _headerText; public string HeaderText { get => _headerText; set => Set(ref _headerText, value); }
        private string _bodyText; public string BodyText { get => _bodyText; set => Set(ref _bodyText, value); }

        private string _buttonText; public string ButtonText { get => _buttonText; set => Set(ref _buttonText, value); }
      
        #endregion

        #region CONTINUE
        public ICommand ContinueCommand { get; }

        private bool _executing = false;

        /// <summary>
        /// The setter calls ChangeCanExecute so the command's predicate, !Executing, is evaluated
        /// again and the button disables while a step runs.
        /// </summary>
        bool Executing
        {
            get => _executing;

            set
            {
                Set(ref _executing, value);
                (ContinueCommand as Command)?.ChangeCanExecute();
            }
        }


        /// <summary>
        /// async void because Command takes a plain Action. Executing is set before the first
        /// await, so taps during a redraw or navigation are refused.
        /// </summary>
        private async void ExecuteContinueCommandAsync()
        {            
            Executing = true;

            // Example: Intro goes to Page1 and redraws, Page1 goes to Done and redraws, and Done
            // leaves the walkthrough without changing the phase.
            switch (_currentViewPhase)
            {
                case ViewPhase.Intro:
                    _currentViewPhase = ViewPhase.Page1;                
                    await InitAsync();
                    break;

                case ViewPhase.Page1:
                    _currentViewPhase = ViewPhase.Done;
                    await InitAsync();
                    break;

                case ViewPhase.Done:
                    // The blank page is pushed and awaited before the state machine event is
                    // fired.
                    await Application.Current.MainPage.Navigation.PushAsync(AutoFacResolver.Resolve<BlankBackgroundView>());
                    await AutoFacResolver.Resolve<IntroToBranelinStateMachine>().SubMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.PreviousState);
                    break;
            }
            // Reached only after the awaited calls finish, which enables the command again.
            Executing = false;
        }
        #endregion

        #region BACK
        public override async void OnBackClicked(object sender, EventArgs e)
        {            
            // The arithmetic relies on the enum order Intro=1, Page1=2, Done=3. Done minus 1 is
            // Page1 and Page1 minus 1 is Intro. The check stops the phase from reaching Undefined,
            // which InitAsync would treat as "keep current" and match no case.
            if (_currentViewPhase > ViewPhase.Intro)
            {
                _currentViewPhase = _currentViewPhase - 1;
                await InitAsync();
            }
        }
        #endregion

        /// <summary>
        /// Order matters: Continue and Back move by position, and Undefined, being 0, is the
        /// default argument that leaves the phase unchanged.
        /// </summary>
        public enum ViewPhase
        {
            Undefined,
            Intro,
            Page1,
            Done
        }                
    }
}
