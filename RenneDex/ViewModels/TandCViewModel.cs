/*
 * Drives the terms-and-privacy screen as a two-state view. Links shows the intro, document links
 * and agree button; Web shows one document in the web view. Link taps switch to Web and load a
 * URL. The next command either returns from Web to Links or, from Links, posts acceptance and
 * fires NextState or ReLogin on the sub-machine passed to Init. When the T&C state machine raises
 * its event, the intro is chosen by the user's training history, and users whose API location
 * names New Zealand go straight to the NZ privacy page.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Appccelerate.StateMachine;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
    public class TandCViewModel : ViewModel, IDisposable
    {
        private readonly RenneDex.StateMachine.TandCStateMachine tandCStateMachine;
        private readonly Services.BranelinCloudAPI _cloudApi;
        private readonly Services.IPopupService _popupService;
        private readonly DataAccess.Services.IDataCache _dataCache;
        private readonly AppTracking.IEventService _eventService;
        /// <summary>
        /// Set by Init; the agree path fires on it, so Init must run before the user can accept.
        /// </summary>
        private IAsyncStateMachine<IComparable, IComparable> subMachineStates;

        /// <summary>
        /// Parameters matched in ExecuteClickCommand, plus the text searched for in the upper-cased
        /// API location.
        /// </summary>
        const string TERMS = "TERMS";
        const string PRIVACY = "PRIVACY";
        const string PRIVACYNZ = "PRIVACY-NZ";
        const string NEWZEALAND = "NEW ZEALAND";

        /// <summary>
        /// Starts as Links and decides what OnNextCommand does: post acceptance, or return from the
        /// web view.
        /// </summary>
        private MiniState currentState;
        private bool _executeNext = true;

        /// <summary>
        /// Setting this refreshes CanExecute on both commands, whose predicates read _executeNext,
        /// so the bound buttons enable and disable together.
        /// </summary>
        private bool ExecuteNext
        {
            get => _executeNext;
            set
            {
                _executeNext = value;
                (ClickCommand as Command)?.ChangeCanExecute();
                (OnNextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        #region commands
        public ICommand ClickCommand { get; private set; }
        /// <summary>
        /// Any parameter, even an unknown one, switches the screen to Web; only the three known
        /// values also set the page and the button text. WebView must already be assigned, since
        /// its Source is set here.
        /// </summary>
        private void ExecuteClickCommand(string param)
        {
            ExecuteNext = false;
            ShowLinks = false;
            ShowWeb = true;
            ShowButton = true;
            currentState = MiniState.Web;

            switch (param)
            {
                case TERMS:
                    {
                        // Terms and the general privacy page label the button Back, so the next
                        // tap returns to the links.
                        AgreeText = Strings.AppResources.TandC_Back;
                        WebView.Source = Strings.AppResources.TermsAndConditionsUrl;

                        _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> { { "screen", "onboarding - terms and conditions" }, { "type", "text" }, { "purpose", "view terms and conditions" }, { "label", "terms and conditions" } });
                    }
                    break;
                case PRIVACY:
                    {
                        AgreeText = Strings.AppResources.TandC_Back;
                        WebView.Source = Strings.AppResources.PrivacyPolicyUrl;

                        _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> { { "screen", "onboarding - privacy policy" }, { "type", "text" }, { "purpose", "view privacy policy" }, { "label", "privacy policy" } });
                    }
                    break;
                case PRIVACYNZ:
                    {
                        // The NZ privacy page, which CheckForNZUserAsync opens on entry, labels
                        // the button Next instead.
                        AgreeText = Strings.AppResources.TandC_Next;
                        WebView.Source = Strings.AppResources.PrivacyPolicyUrl_nz;

                        _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> { { "screen", "onboarding - privacy policy" }, { "type", "text" }, { "purpose", "view privacy policy" }, { "label", "privacy policy" } });
                    }
                    break;
                default:
                    break;
            }

            // The flag is cleared and restored within one synchronous call, so it only blocks
            // re-entry during this method.
            ExecuteNext = true;
        }

        public ICommand OnNextCommand { get; private set; }
        /// <summary>
        /// In Web state this only restores the Links view with the agree text; in Links state it
        /// posts acceptance. Example for an NZ user: the screen opens on the NZ privacy page, the
        /// first Next returns to Links, and the second posts acceptance.
        /// </summary>
        private async Task ExecuteNextCommandAsync()
        {
            ExecuteNext = false;
            try
            {
                await _popupService.ShowActivityPopup(false, false);

                if (currentState == MiniState.Links)
                {
                    //send back to server that we accepted T&C
                    var result = await _cloudApi.PostTandCAccepted(_dataCache.Token);

                    //make sure things were processed correctly
                    if (await ProcessCloudResult(_popupService, result))
                    {
                        // Marked agreed only when ProcessCloudResult reports success; otherwise
                        // ReLogin is fired instead of NextState.
                        _dataCache.TandCAgreed = true;

                        await subMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
                    }
                    else
                    {
                        await subMachineStates.Fire(BranelinShared.NTAStateEnums.StateEvent.ReLogin);
                    }

                    // This agree event is tracked whether or not the server call succeeded.
                    _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object> { { "screen", "onboarding" }, { "type", "button" }, { "purpose", "agree to terms" }, { "label", "I agree" } });
                }
                else
                {
                    ShowWeb = false;
                    ShowLinks = true;
                    AgreeText = Strings.AppResources.TandC_Agree;
                    currentState = MiniState.Links;
                }

            }
            finally
            {
                // The finally block hides the popup and re-enables the commands even when the
                // server call or a state transition throws.
                await _popupService.HideActivityPopup();

                ExecuteNext = true;
            }
        }
        #endregion

        #region properties
        Xamarin.Forms.WebView webView;
        public Xamarin.Forms.WebView WebView 
        { 
            get => webView;
            set => Set(ref webView, value);
        }

        bool showLinks;
        public bool ShowLinks
        {
            get => showLinks;
            set => Set(ref showLinks, value);
        }

        bool showWeb;
        public bool ShowWeb
        {
            get => showWeb;
            set => Set(ref showWeb, value);
        }

        bool showButton ;
        public bool ShowButton
        {
            get => showButton ;
            set => Set(ref showButton, value);
        }

        string intro;
        public string Intro
        {
            get => intro;
            set => Set(ref intro, value);
        }

        string terms;
        public string Terms
        {
            get => terms;
            set => Set(ref terms, value);
        }

        string privacy;
        public string Privacy
        {
            get => privacy;
            set => Set(ref privacy, value);
        }

        string agreeText;
        public string AgreeText
        {
            get => agreeText;
            set => Set(ref agreeText, value);
        }
        #endregion

        public TandCViewModel(RenneDex.StateMachine.TandCStateMachine stateMachine, Services.BranelinCloudAPI branelinCloudApi, Services.IPopupService popupService, DataAccess.Services.IDataCache dataCache, AppTracking.IEventService eventService)
        {
            // Starts in Links with no button text; CheckForNZUserAsync fills in the visible
            // content when the state machine event arrives.
            ShowWeb = false;
            AgreeText = string.Empty;
            Intro = Strings.AppResources.TandC_Intro;
            Terms = Strings.AppResources.TandC_Terms;
            Privacy = Strings.AppResources.TandC_Privacy;
            currentState = MiniState.Links;
            _cloudApi = branelinCloudApi;
            _popupService = popupService;
            _dataCache = dataCache;
            _eventService = eventService;

            if (stateMachine != null)
            {
                stateMachine.OnTandCState += StateMachine_OnTandCState;
                tandCStateMachine = stateMachine;
            }

            // Both predicates read the backing field directly; the ExecuteNext setter is what
            // tells the commands to query them again.
            ClickCommand = new Command<string>(param => ExecuteClickCommand(param), _ => _executeNext);
            OnNextCommand = new AsyncCommand(ExecuteNextCommandAsync, () => _executeNext);
        }

        public void Init(IAsyncStateMachine<IComparable, IComparable> subStateMachine)
        {
            subMachineStates = subStateMachine;

            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object> { { "screen", "onboarding - terms and conditions" } });
        }

        /// <summary>
        /// Shows the activity popup for each page load, and WebView_Navigated hides it when
        /// navigation completes; neither task is awaited.
        /// </summary>
        internal void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            _ = _popupService.ShowActivityPopup(false, false);
        }

        internal void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            _ = _popupService.HideActivityPopup();
        }

        /// <summary>
        /// TrainingDaysCount above zero selects the updated intro and allows the updated-terms
        /// popup; a null Me, a null count or zero selects the plain intro.
        /// </summary>
        private async void StateMachine_OnTandCState(object sender, EventArgs e)
        {
            // Users who have already trained see the updated terms intro
            if (_dataCache.Me != null && _dataCache.Me.TrainingDaysCount != null && _dataCache.Me.TrainingDaysCount > 0)
            {
                Intro = Strings.AppResources.TandC_Intro_Updated;
                await CheckForNZUserAsync(true);
            }
            else
            {
                Intro = Strings.AppResources.TandC_Intro;
                await CheckForNZUserAsync(false);
            }
        }

        public async Task CheckForNZUserAsync(bool bTermsUpdated)
        {
            if (string.IsNullOrEmpty(Intro))
            {
                Intro = Strings.AppResources.TandC_Intro;
            }
            Terms = Strings.AppResources.TandC_Terms;
            Privacy = Strings.AppResources.TandC_Privacy;

            // The location is upper-cased first, so the match ignores case. A match opens the NZ
            // privacy page through ClickCommand instead of showing the links.
            if (Services.HttpServiceUtils.APILocation.ToUpperInvariant().Contains(NEWZEALAND))
            {
                if (bTermsUpdated)
                {
                    _ = await _popupService.DisplayMessage(Strings.AppResources.TandC_Updated_Title, Strings.AppResources.TandC_Updated_Message, Strings.AppResources.TandC_Updated_OK, string.Empty);
                }

                ClickCommand.Execute(PRIVACYNZ);
            }
            else
            {
                AgreeText = Strings.AppResources.TandC_Agree;
                ShowLinks = true;
                ShowButton = true;
            }
        }

        /// <summary>
        /// Shows the help message and discards the popup's result.
        /// </summary>
        public async override void OnHelpMenu(object sender, EventArgs e)
        {
            _ = await _popupService.DisplayMessage(Strings.AppResources.TandC_Help_Title, Strings.AppResources.TandC_Help_Message, Strings.AppResources.TandC_Help_Back, string.Empty);
        }


        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Drops the subscription made in the constructor.
                if (tandCStateMachine != null)
                {
                    tandCStateMachine.OnTandCState -= StateMachine_OnTandCState;
                }
            }
        }
        #endregion

        /// <summary>
        /// Links is the list with the agree button; Web is a document open in the web view.
        /// </summary>
        enum MiniState { Links, Web};
    }
}
