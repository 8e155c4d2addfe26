/*
 * Drives the screen shown when the registration state machine reaches its not-eligible state.
 * SetText turns Markdown title and body into HTML for binding and keeps the parsed body so the
 * support command can take its first link URL as the e-mail recipient. When the state event fires,
 * any text still empty falls back to resource strings. Each of the three async commands clears its
 * own flag before firing the sub-machine (previous or next state), so a button stays disabled once
 * tapped. The re-enter and support paths then record a tracking event, and Dispose removes the
 * state handler added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Markdig;
using Markdig.Extensions.EmphasisExtras;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using Microsoft.Extensions.Options;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using static RenneDex.BranelinShared.NTAStateEnums;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.StateMachine.Registration;
using RenneDex.Views.Registration;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
    public class NotEligibleViewModel : ViewModel, IDisposable
    {
        #region Fields

        private readonly NewRegistrationStateMachine newRegStateMachine;

        private readonly IPopupService _popupService;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;

        #endregion
        #region Properties

        /// <summary>
        /// Raises property change and re-queries the command's can-execute so a bound button
        /// updates. The commands below write the backing field directly and refresh can-execute
        /// themselves. It starts true, so the button is enabled at first.
        /// </summary>
        public bool ExecuteReEnter
        {
            get => executeReEnter;
            set
            {
                Set(ref executeReEnter, value);
                (ReEnterCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }
        private bool executeReEnter = true;
        public bool ExecuteSupport
        {
            get => executeSupport;
            set
            {
                Set(ref executeSupport, value);
                (SupportCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }
        private bool executeSupport = true;
        public bool ExecuteOk
        {
            get => executeOk;
            set
            {
                Set(ref executeOk, value);
                (OkCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }
        private bool executeOk = true;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }
        private string _title;

        public string Body
        {
            get => _body;
            set => Set(ref _body, value);
        }
        private string _body;

        public ICommand ReEnterCommand { get; private set; }
        public ICommand SupportCommand { get; private set; }
        public ICommand OkCommand { get; private set; }
        #endregion
        #region Methods

        public NotEligibleViewModel(NewRegistrationStateMachine stateMachine,
            IPopupService popupService,
            IDataCache dataCache,
            IEventService eventService
            )
        {
            _popupService = popupService;
            _dataCache = dataCache;
            _eventService = eventService;

            if (stateMachine != null)
            {
                // The handler fills in fallback text each time the not-eligible state is entered.
                stateMachine.OnNotEligibleState += StateMachine_OnNotEligibleState;

                newRegStateMachine = stateMachine;
            }

            ReEnterCommand = new AsyncCommand(ExecuteReEnterCommandAsync, () => executeReEnter, allowsMultipleExecutions: false);
            SupportCommand = new AsyncCommand(ExecuteSupportCommandAsync, () => executeSupport, allowsMultipleExecutions: false);
            // The flag is cleared before the transition so a second tap can't fire again while it
            // runs. After the await, can-execute is queried again, but the flag is still false, so
            // the button stays disabled unless ExecuteOk is set back to true.
            OkCommand = new AsyncCommand(async () =>
            {
                executeOk = false;
                (OkCommand as AsyncCommand)?.ChangeCanExecute();
                await newRegStateMachine.SubMachineStates.Fire(StateEvent.NextState);
                (OkCommand as AsyncCommand)?.ChangeCanExecute();
            }, () => executeOk, allowsMultipleExecutions: false);
        }

        /// <summary>
        /// Nothing here sets the flag back to true. The tracking event is recorded only after the
        /// transition completes, so if Fire throws, no event is tracked.
        /// </summary>
        private async Task ExecuteReEnterCommandAsync()
        {
            executeReEnter = false;
            (ReEnterCommand as AsyncCommand)?.ChangeCanExecute();
            await newRegStateMachine.SubMachineStates.Fire(StateEvent.PreviousState);

            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                {"screen", "onboarding - couldn't find you"},
                {"type", "button"},
                {"purpose", "re-enter my dob"},
                {"label", "re-enter my dob"}
            });
        }

        private async Task ExecuteSupportCommandAsync()
        {
            executeSupport = false;
            (SupportCommand as AsyncCommand)?.ChangeCanExecute();

            // htmlDoc is set only when SetText receives a non-empty body. Without it, the command
            // only disables itself: no e-mail, no transition and no tracking.
            if (htmlDoc?.Count > 0)
            {
                // Takes the first link found in any paragraph, in document order. For example, a
                // body of "See [help](a) or [more](b)" yields Url "a".
                var linkInline = htmlDoc
                    .Descendants<ParagraphBlock>()
                    .SelectMany(x => x.Inline?.Descendants<LinkInline>())
                    .FirstOrDefault();
                // A missing or empty URL skips the whole e-mail, transition and tracking path.
                if (!string.IsNullOrEmpty(linkInline?.Url))
                {
                    var appDetails = AutoFacResolver.Resolve<App>();
                    var anonId = appDetails.AnonymousId;
                    try
                    {
                        List<string> to = new List<string>
                        {
                            linkInline.Url
                        };

                        // The layout is the intro text, two blank-line pairs, a header line, then
                        // the account e-mail and the anonymous id, each on its own CRLF line. A
                        // null user or account concatenates as an empty line.
                        string body = AppResources.Support_InAppBody + "\r\n\r\n" + "\r\n\r\n" + "Support Information:" + "\r\n" +
                        _dataCache.Me?.Account?.Email + "\r\n" + anonId;
                        var message = new EmailMessage
                        {
                            Subject = AppResources.Support_InAppSubject,
                            Body = body,
                            To = to
                        };
                        await Email.ComposeAsync(message);
                    }
                    catch (FeatureNotSupportedException)
                    {
                        // Both failure paths show the same message, and execution carries on to
                        // the transition below.
                        await _popupService.DisplayMessage(AppResources.Support_EmailErrorTitle, AppResources.Support_EmailErrorMessage, AppResources.Support_EmailErrorOK);
                    }
                    catch (Exception)
                    {
                        // Some other exception occurred
                        await _popupService.DisplayMessage(AppResources.Support_EmailErrorTitle, AppResources.Support_EmailErrorMessage, AppResources.Support_EmailErrorOK);
                    }

                    // Registration moves forward whether or not the composer opened.
                    await newRegStateMachine.SubMachineStates.Fire(StateEvent.NextState);

                    _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
                    {
                        {"screen", "onboarding - couldn't find you"},
                        {"type", "button"},
                        {"purpose", "contact support"},
                        {"label", "contact support"}
                    });
                }
            }
        }

        /// <summary>
        /// The pipeline is rebuilt on every call and used for both strings. The title is only
        /// rendered, while the body is also parsed. An empty argument leaves the previous value
        /// untouched, so the fallback in the state handler can still apply.
        /// </summary>
        public void SetText(string title, string body)
        {
            var md = new MarkdownPipelineBuilder()
                .UsePreciseSourceLocation()
                .UseEmphasisExtras(EmphasisExtraOptions.Strikethrough
                                  | EmphasisExtraOptions.Subscript
                                  | EmphasisExtraOptions.Inserted
                                  | EmphasisExtraOptions.Superscript
                                  | EmphasisExtraOptions.Marked
                                  )
                .Build();

            if (!string.IsNullOrEmpty(title))
            {
                Title = Markdown.ToHtml(title, md);
            }

            if (!string.IsNullOrEmpty(body))
            {
                // The parsed tree is kept for the link lookup in the support command. The HTML is
                // produced separately from the same source and pipeline.
                htmlDoc = Markdown.Parse(body, md);
                Body = Markdown.ToHtml(body, md);
            }
        }
        MarkdownDocument htmlDoc;

        /// <summary>
        /// Only empty values are replaced, so text already set through SetText wins. A fallback
        /// body sets no htmlDoc, so the support command then does nothing.
        /// </summary>
        private void StateMachine_OnNotEligibleState(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Title))
            {
                Title = AppResources.Registration_NotEligible_BackupTitle;
            }
            if (string.IsNullOrEmpty(Body))
            {
                Body = AppResources.Registration_NotEligible_BackupBody;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes only on an explicit Dispose, not during finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && newRegStateMachine != null)
            {
                newRegStateMachine.OnNotEligibleState -= StateMachine_OnNotEligibleState;
            }
        }
        #endregion
    }
}
