/*
 * Drives one page of a multi-message popup: Init renders one message's markdown to HTML, picks the
 * icon and the layout of the back and next buttons, and logs an optional "shown" event. Each step
 * forward pushes a new popup with its own instance of this view model at the next index, and each
 * step back pops the top one. The popups therefore form a stack, and every page keeps its own
 * index and state. On the last page, OK pops the whole stack, advances the sub state machine,
 * raises the callbacks and logs the optional "closed" event. Tapped links are routed through the
 * login blurb state machine or opened in a web view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Appccelerate.StateMachine;
using HtmlAgilityPack;
using Markdig;
using Markdig.Renderers;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.StateMachine;
using RenneDex.Views;
using RenneDex.Views.GenericViews;
using GenericWebView = RenneDex.Views.GenericViews.GenericWebView;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Grid = Xamarin.Forms.Grid;
using RenneDex.BranelinShared;
using RenneDex.Controls;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.AppTracking;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// Every popup page gets its own instance, resolved with its view. The caller must run Init on
    /// it before the page is shown.
    /// </summary>
    public class BlurbPopupViewModel : ViewModel, IDisposable
    {
        readonly LoginBlurbStateMachine _blurbStateMachine;
        readonly IDataCache _dataCache;
        readonly IPopupService _popupService;
        readonly IEventService _eventService;
        /// <summary>
        /// Sub state machine handed in by the caller. It is advanced with _eventToFire when the
        /// last page is confirmed, and it is passed on to every page pushed after this one.
        /// </summary>
        IAsyncStateMachine<IComparable, IComparable> _subMachineStates;
        StateEvent _eventToFire;
        EventHandler _eventHandlerToFire;
        /// <summary>
        /// Zero-based index of the page this instance shows. It is set only in Init and never
        /// changes afterwards, because moving to another page creates a new instance.
        /// </summary>
        int _currentBlurbIndex;
        /// <summary>
        /// Icon source for this page. ShowBlurb passes it on as the icon of the next page, so a
        /// per-message override stays in place for the pages after it unless they set their own.
        /// </summary>
        string _image;

        List<BlurbModel> _blurbs;

        BlurbControl _blurbControl;
        /// <summary>
        /// Analytics payloads. The "event_name" entry names the event, and the remaining entries
        /// are sent as its properties.
        /// </summary>
        Dictionary<string, object> _onShowEventData;
        Dictionary<string, object> _onCloseEventData;
        /// <summary>
        /// Link targets that a message's markdown can use in place of a real URL. OnBlurbTapped
        /// compares the extracted href against these values.
        /// </summary>
        const string DiMaggioSettings = "DiMaggioSettings";
        const string DiMaggioProgress = "DiMaggioProgress";
        const string DiMaggioWhatsNew = "DiMaggioWhatsNew";

        bool _isExecutingTransition = false;
        /// <summary>
        /// Set around each back or next action. Both commands can run only while this is false, so
        /// a second tap during a push or pop is ignored.
        /// </summary>
        public bool IsExecutingTransition
        {
            get { return _isExecutingTransition; }
            set
            {
                // Reading the command properties here creates the commands if they don't exist
                // yet, so their CanExecute is always refreshed.
                _isExecutingTransition = value;
                (OnOKCommand as AsyncCommand)?.ChangeCanExecute();
                (OnBackCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Set by the view. Init calls it to show or hide the arrow-style back control that is used
        /// instead of the back button.
        /// </summary>
        public Action<bool> ShowBackArrow;

        string currentSubHeader;
        public string CurrentSubHeader { get => currentSubHeader; set => Set(ref currentSubHeader, value); }

        string currentBlurb;
        public string CurrentBlurb { get => currentBlurb; set => Set(ref currentBlurb, value); }

        TextAlignment justifyText;
        public TextAlignment JustifyText { get => justifyText; set => Set(ref justifyText, value); }

        int blurbCount;
        public int BlurbCount { get => blurbCount; set => Set(ref blurbCount, value); }

        int position;
        public int Position { get => position; set => Set(ref position, value); }

        public BlurbControl BlurbControl { get => _blurbControl; set => Set(ref _blurbControl, value); }

        string backButtonText;
        public string BackButtonText { get => backButtonText; set => Set(ref backButtonText, value); }

        bool showBackButton;
        public bool ShowBackButton { get => showBackButton; set => Set(ref showBackButton, value); }

        string nextButtonText;
        public string NextButtonText { get => nextButtonText; set => Set(ref nextButtonText, value); }

        int nextButtonColumn;
        public int NextButtonColumn { get => nextButtonColumn; set => Set(ref nextButtonColumn, value); }

        /// <summary>
        /// Grid placement of the next button. Column 2 with span 8 centres it on its own; column 6
        /// with span 6 leaves room for a back button on the left.
        /// </summary>
        int nextButtonColSpan = 4;
        public int NextButtonColSpan { get => nextButtonColSpan; set => Set(ref nextButtonColSpan, value); }

        /// <summary>
        /// Height 0 hides the icon row. Init sets 150 only when an icon or an override is present.
        /// </summary>
        GridLength _imageHeight = new GridLength(0);
        public GridLength ImageHeight { get => _imageHeight; set => Set(ref _imageHeight, value); }

        ICommand _backCommand;
        public ICommand OnBackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    _backCommand = new AsyncCommand(async () =>
                    {
                        IsExecutingTransition = true;

                        // PreviousBlurb pops this popup and so shows the page beneath it, which is
                        // still on the stack with its own state.
                        if (_currentBlurbIndex > 0)
                        {
                            await PreviousBlurb();
                        }

                        // Clearing the flag runs ChangeCanExecute, which enables both buttons
                        // again.
                        IsExecutingTransition = false;

                    }, () => !IsExecutingTransition);
                }

                return _backCommand;
            }
        }

        ICommand _onOkCommand;
        public ICommand OnOKCommand
        {
            get
            {
                if (_onOkCommand == null)
                {
                    _onOkCommand = new AsyncCommand(async () =>
                    {
                        IsExecutingTransition = true;

                        // Example: with 3 messages, pages 0 and 1 push the next page, and page 2
                        // closes the whole sequence.
                        if (_currentBlurbIndex < blurbCount - 1)
                        {
                            await NextBlurb();
                        }
                        else
                        {
                            // The popup stack is removed before the sub machine is advanced, so
                            // whatever the next state shows does not appear underneath the popups.
                            _popupService.PopAllPopup();
                            if (_subMachineStates != null)
                            {
                                await _subMachineStates.Fire(_eventToFire);
                            }

                            _eventHandlerToFire?.Invoke(this, null);

                            _dataCache.BlurbPopupOnOKEvent?.Invoke(this, null); // for Tutorials with nested blurbs (pre/post)

                            // Example: {"event_name":"x","id":3} is logged as event "x" with
                            // properties {"id":3}. All pages share this dictionary, so removing
                            // the name and clearing it afterwards keeps the event from being
                            // logged again.
                            if (_onCloseEventData != null && _onCloseEventData.Count > 0 && _onCloseEventData.TryGetValue("event_name", out var name))
                            {
                                _onCloseEventData.Remove("event_name");
                                _eventService.TrackEvent(name as string, _onCloseEventData);
                            }

                            // Both dictionaries belong to the caller, so clearing them here also
                            // empties the caller's copies.
                            _onShowEventData?.Clear();
                            _onCloseEventData?.Clear();
                        }

                        IsExecutingTransition = false;

                    }, () => !IsExecutingTransition);
                }

                return _onOkCommand;
            }
        }

        public BlurbPopupViewModel(LoginBlurbStateMachine stateMachine, IDataCache dataCache, IPopupService popupService, IEventService eventService)
        {
            _blurbStateMachine = stateMachine;
            _dataCache = dataCache;
            _popupService = popupService;
            _eventService = eventService;
        }

        /// <summary>
        /// Has to run after BlurbControl is set whenever an icon will be shown, because the SVG is
        /// loaded into its SVGControl. currentBlurb selects the page, and the two dictionaries are
        /// optional analytics payloads.
        /// </summary>
        public void Init(List<BlurbModel> blurbList, string blurbIcon, IAsyncStateMachine<IComparable, IComparable> subMachineStates, StateEvent eventToFire, int currentBlurb = 0, EventHandler eventHandler = null, TextAlignment justify = TextAlignment.Center, Dictionary<string, object> onShowEventData = null, Dictionary<string, object> onCloseEventData = null)
        {
            _subMachineStates = subMachineStates;
            _eventToFire = eventToFire;
            _eventHandlerToFire = eventHandler;
            _currentBlurbIndex = currentBlurb;
            JustifyText = justify;
            _blurbs = blurbList;
            // Both BlurbCount and Position are bound, so the view can show which page this is, for
            // example the second of three.
            BlurbCount = _blurbs.Count;
            Position = _currentBlurbIndex;
            _onShowEventData = onShowEventData;
            _onCloseEventData = onCloseEventData;

            //Assign SVG from Blurb
            if (!string.IsNullOrEmpty(blurbIcon))
            {
                _image = blurbIcon;
                ImageHeight = new GridLength(150);
            }

            // A per-message SvgOverride takes precedence over the shared icon.
            if (blurbList.Count > 0 && !string.IsNullOrEmpty(blurbList[Position].SvgOverride))
            {
                _image = blurbList[Position].SvgOverride;
                ImageHeight = new GridLength(150);
            }

            if (!string.IsNullOrEmpty(_image))
            {
                // The image is drawn with the app resource colour "branelin_blue".
                SVGServices.LoadImage(_blurbControl.SVGControl, _image, (Color)Application.Current.Resources["branelin_blue"]);
            }


            if (_blurbs.Count > 0)
            {
                CurrentSubHeader = _blurbs[Position].Subheader ?? "";
                // The pipeline keeps precise source positions and adds the extra emphasis
                // syntaxes. The output HTML is bound for display, and OnBlurbTapped also parses it
                // to find link targets.
                var markdigPipeline = new MarkdownPipelineBuilder().UsePreciseSourceLocation().UseEmphasisExtras(Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Default).Build();
                CurrentBlurb = Markdown.ToHtml(_blurbs[Position].Text ?? "", markdigPipeline);

                // True when the message supplies its own next text. In that case, and unless a
                // custom previous text is also given, the arrow control takes the place of the
                // back button.
                bool setBackButtonToArrow = false;

                //XXX 2) if NextActionText property is null -> show "Got It" and "Back" to maintain old functionality
                if (string.IsNullOrEmpty(_blurbs[Position].NextActionText))
                {
                    // Without custom text, every page but the last shows the next label, and the
                    // last one shows the OK label.
                    NextButtonText = Position < blurbCount - 1 ? AppResources.PopupBlurbNextButton : AppResources.PopupBlurbOKButton;
                }
                else// custom text for the MainPage (*diMaggio*)
                {
                    NextButtonText = _blurbs[Position].NextActionText;
                    setBackButtonToArrow = true;
                }

                //XXX 3) if PreviousActionText property is not empty -> show Next and Text, where the user defines what to show in each (NOT USING Next Property always it is "GotIt")
                if (!string.IsNullOrEmpty(_blurbs[Position].PreviousActionText))
                {
                    // A custom previous text always shows the text back button and the split
                    // layout, even on the first page.
                    NextButtonColumn = 6;
                    NextButtonColSpan = 6;
                    BackButtonText = _blurbs[Position].PreviousActionText;
                    ShowBackButton = true;
                    ShowBackArrow?.Invoke(false);

                }
                else if (!setBackButtonToArrow)
                {
                    ShowBackArrow?.Invoke(false);
                    BackButtonText = AppResources.BackButton;
                    // With the standard layout, the first page has no back button and its next
                    // button is centred. Later pages place the back and next buttons side by side.
                    ShowBackButton = Position == 0 ? false : true;

                    if (Position == 0)
                    {
                        //to one at a time
                        NextButtonColumn = 2;
                        NextButtonColSpan = 8;
                    }
                    else
                    {
                        // back and forth display for blurbs
                        // to show the back button and next button
                        NextButtonColumn = 6;
                        NextButtonColSpan = 6;
                    }
                }
                else
                {
                    // Arrow mode: the text back button stays hidden, and the arrow appears on
                    // every page except the first.
                    ShowBackButton = false;
                    ShowBackArrow?.Invoke(Position == 0 ? false : true);
                    NextButtonColumn = 2;
                    NextButtonColSpan = 8;
                }
            }
            else
            {
                CurrentBlurb = "";
            }

            //Event
            if (_onShowEventData != null && _onShowEventData.Count > 0 && _onShowEventData.TryGetValue("event_name", out var name))
            {
                // The name is removed before logging so it isn't sent as a property. ShowBlurb
                // passes null here for later pages, so this event is logged only for the page the
                // caller opened.
                _onShowEventData.Remove("event_name");
                _eventService.TrackEvent(name as string, _onShowEventData);
            }

        }

        /// <summary>
        /// Depth-first search over the parsed message. It stops at the first anchor, searching a
        /// node's children before its later siblings. Example: "&lt;p&gt;See &lt;a
        /// href="DiMaggioSettings"&gt;here&lt;/a&gt;&lt;/p&gt;" gives "DiMaggioSettings". A result
        /// of "" means no link was found.
        /// </summary>
        string GetUrl(HtmlNodeCollection nodes)
        {
            foreach (HtmlNode node in nodes)
            {
                if (node.Name == "a")
                {
                    return node.GetAttributeValue("href", "");
                }

                if (node.HasChildNodes)
                {
                    var url = GetUrl(node.ChildNodes);
                    if (!string.IsNullOrEmpty(url))
                    {
                        return url;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// blurb is the rendered HTML of the tapped message, and only its first link found by
        /// GetUrl is acted on. The special targets do something only while the login blurb sub
        /// machine is running, and in that case the popups are dismissed after the machine has been
        /// fired.
        /// </summary>
        public async void OnBlurbTapped(string blurb, TappedEventArgs e)
        {

            if (!string.IsNullOrEmpty(blurb))
            {
                HtmlDocument htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(blurb);
                string url = GetUrl(htmlDocument.DocumentNode.ChildNodes);
                if (!string.IsNullOrEmpty(url))
                {
                    switch (url)
                    {
                        case DiMaggioSettings:
                            // Go to Settings before dismissing the Popup
                            if (_blurbStateMachine?.SubMachineStates?.IsRunning == true)
                            {
                                // This instance's sub machine is passed as the event argument
                                // together with the target.
                                await _blurbStateMachine.SubMachineStates.Fire(LoginBlurbStateMachine.BlurbStateEvent.Settings, _subMachineStates);
                                _popupService.PopAllPopup();
                            }
                            break;

                        case DiMaggioProgress:
                            // Go to Progress before dismissing the Popup
                            if (_blurbStateMachine?.SubMachineStates?.IsRunning == true)
                            {
                                await _blurbStateMachine.SubMachineStates.Fire(LoginBlurbStateMachine.BlurbStateEvent.Progress, _subMachineStates);
                                _popupService.PopAllPopup();
                            }
                            break;

                        case DiMaggioWhatsNew:
                            if (_blurbStateMachine?.SubMachineStates?.IsRunning == true)
                            {
                                await _blurbStateMachine.SubMachineStates.Fire(LoginBlurbStateMachine.BlurbStateEvent.WhatsNew, _subMachineStates);
                                _popupService.PopAllPopup();
                            }
                            break;

                        default:
                            // For any other target, the helper returns web view data or null. When
                            // it returns null, nothing more happens here.
                            URLDataForWebView urlData = await BranelinUtils.LaunchEmail(url, _subMachineStates);
                            if (urlData != null)
                            {
                                if (_blurbStateMachine?.SubMachineStates?.IsRunning == true)
                                {
                                    await _blurbStateMachine.SubMachineStates.Fire(LoginBlurbStateMachine.BlurbStateEvent.URL, urlData);
                                    _popupService.PopAllPopup();
                                }
                                else
                                {
                                    // When no blurb state machine is running, the page is pushed
                                    // directly onto the main navigation stack.
                                    GenericWebView urlView = AutoFacResolver.Resolve<GenericWebView>();
                                    urlView.ShowWeb(urlData.Site);
                                    var app = AutoFacResolver.Resolve<App>();
                                    _popupService.PopAllPopup();
                                    await app.MainPage.Navigation.PushAsync(urlView);
                                    // The back button added to the web page pops it and then
                                    // advances this popup's sub machine to its next state.
                                    app.EnableBackButton(urlView, new EventHandler((sender, args) =>
                                    {
                                        app.MainPage.Navigation.PopAsync();
                                        _subMachineStates?.Fire(RenneDex.BranelinShared.NTAStateEnums.StateEvent.NextState);
                                    }));
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// fromSwipe lets a swipe past the last page act like the OK button, so the sequence
        /// closes. That path relies on OnOKCommand having been created already.
        /// </summary>
        public async Task NextBlurb(bool fromSwipe = false)
        {
            if (_currentBlurbIndex < _blurbs.Count - 1)
            {
                await ShowBlurb(_currentBlurbIndex + 1);
            }
            else if (fromSwipe)
            {
                _onOkCommand.Execute(null);
            }
        }

        /// <summary>
        /// Going back pops only this popup. The page below it was never removed, so it reappears
        /// unchanged.
        /// </summary>
        public async Task PreviousBlurb(bool fromSwipe = false)
        {
            if (_currentBlurbIndex > 0)
            {
                await _popupService.PopPopupAsync();
            }
            else if (fromSwipe)
            {
                _backCommand.Execute(null);
            }
        }

        /// <summary>
        /// Builds the page at blurbIndex as a new popup. It carries over the same list, icon,
        /// machine, event, handler, alignment and close payload, but with no show payload.
        /// </summary>
        async Task ShowBlurb(int blurbIndex)
        {
            var dialog = AutoFacResolver.Resolve<BlurbPopupView>();
            (dialog.BindingContext as BlurbPopupViewModel).Init(_blurbs, _image, _subMachineStates, _eventToFire, blurbIndex, _eventHandlerToFire, justifyText, null, _onCloseEventData);
            await _popupService.PushPopupAsync(dialog);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Derived types can override this. The base version releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        #endregion

    }
}
