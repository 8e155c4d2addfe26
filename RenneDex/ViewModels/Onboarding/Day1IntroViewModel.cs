/*
 * Shows a sequence of onboarding tips, one popup per tip, and hands control to a state machine
 * after the last one. Every popup has its own view and view model. Init fills the bound properties
 * for a single tip index. Moving forward resolves a fresh view, calls Init on its view model with
 * the next index and pushes it on top of the popup stack, so going back only needs to pop the top
 * popup. The continue command either advances and logs a tracking event or, on the last tip, pops
 * every popup of this view type and fires the next event on the supplied sub-machine or the
 * app-wide machine. The tip list, layout options, sub-machine and event pass unchanged from each
 * popup to the next.
 */
using System;
using System.Collections.Generic;
using Appccelerate.StateMachine;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.ObjectModel;

using RenneDex.Services;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Views.Training.Onboarding;
using RenneDex.Controls;
using Markdig;
using System.Windows.Input;
using RenneDex.AppTracking;

namespace RenneDex.ViewModels.Onboarding
{
    public class Day1IntroViewModel : ViewModel, IDisposable
    {
        readonly IPopupService _popupService;
        readonly IEventService _eventService;
        /// <summary>
        /// Index of the tip this instance shows. Only Init sets it and nothing advances it, because
        /// each later tip lives in its own instance.
        /// </summary>
        int currentBlurbIndex;
        List<BlurbModel> blurbs;
        string blurbImage;
        BlurbControl blurbControl;
        /// <summary>
        /// Optional sub-machine and the event fired on it after the last tip. When the sub-machine
        /// is null, the app-wide machine's next-state event is fired instead.
        /// </summary>
        private IAsyncStateMachine<IComparable, IComparable> subMachineStates;
        private IComparable eventToFire;

        /// <summary>
        /// Guards against double taps: the setter makes the command re-check CanExecute, so the
        /// continue button is disabled while a push or a transition is being awaited.
        /// </summary>
        private bool _isExecutingTransition;
        public bool IsExecutingTransition
        {
            get => _isExecutingTransition;
            set
            {
                _isExecutingTransition = value;
                if (OnNextCommand is AsyncCommand command)
                {
                    command.ChangeCanExecute();
                }
            }
        }
        /// <summary>
        /// The view must set this before Init runs. Init calls it with true only when the tip index
        /// is above zero, so the first tip never shows a back arrow.
        /// </summary>
        public Action<bool> ShowBackArrow;

        GridLength iconHeight;
        public GridLength IconHeight { get => iconHeight; set => Set(ref iconHeight, value); }

        Thickness iconMargin;
        public Thickness IconMargin { get => iconMargin; set => Set(ref iconMargin, value); }

        string currentSubHeader;
        public string CurrentSubHeader { get => currentSubHeader; set => Set(ref currentSubHeader, value); }

        string currentBlurb;
        public string CurrentBlurb { get => currentBlurb; set => Set(ref currentBlurb, value); }

        TextAlignment horizontalTextJustify;
        public TextAlignment HorizontalTextJustify { get => horizontalTextJustify; set => Set(ref horizontalTextJustify, value); }

        TextAlignment verticalTextJustify;
        public TextAlignment VerticalTextJustify { get => verticalTextJustify; set => Set(ref verticalTextJustify, value); }

        LayoutOptions verticalJustify;
        public LayoutOptions VerticalJustify { get => verticalJustify; set => Set(ref verticalJustify, value); }

        int blurbCount;
        public int BlurbCount { get => blurbCount; set => Set(ref blurbCount, value); }

        int position;
        public int Position { get => position; set => Set(ref position, value); }

        public BlurbControl BlurbControl { get => blurbControl; set => Set(ref blurbControl, value); }

        string nextButtonText;
        public string NextButtonText { get => nextButtonText; set => Set(ref nextButtonText, value); }

        private ICommand _onNextCommand;
        public ICommand OnNextCommand => _onNextCommand ?? (_onNextCommand = new AsyncCommand(
                                                     async () =>
                                                     {
                                                         IsExecutingTransition = true;
                                                         // With 3 tips (indices 0 to 2), blurbCount is 3, so
                                                         // tips 0 and 1 push the next popup. On tip 2, 2 < 2
                                                         // is false and the flow leaves the tips.
                                                         if (currentBlurbIndex < blurbCount - 1)
                                                         {
                                                             await NextBlurb();

                                                             // The pushed popup has its own view model, so this
                                                             // instance's header and HTML text still describe the
                                                             // tip that was on screen when continue was tapped,
                                                             // and that tip is what gets tracked.
                                                             if (currentBlurb != null)
                                                             {
                                                                 _eventService.TrackEvent("app_link_tapped",
                                                                     new Dictionary<string, object>
                                                                     {
                                                                         {"screen", "login education blurb"},
                                                                         {"type", "button"},
                                                                         {
                                                                             "purpose",
                                                                             "viewed next education blurb"
                                                                         },
                                                                         {"label", "continue"},
                                                                         {
                                                                             "educational_blurb_title",
                                                                             currentSubHeader
                                                                         },
                                                                         {
                                                                             "educational_blurb",
                                                                             currentBlurb
                                                                         }
                                                                     });
                                                             }
                                                         }
                                                         else
                                                         {
                                                             // Removes every popup of this view type, however
                                                             // many tips were stacked, so none remain when the
                                                             // next state runs.
                                                             _popupService.PopAllPopup(typeof(Day1IntroView));
                                                             if (subMachineStates != null)
                                                             {
                                                                 await subMachineStates.Fire(eventToFire);
                                                             }
                                                             else
                                                             {
                                                                 await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(BranelinShared.NTAStateEnums.StateEvent.NextState);
                                                             }
                                                         }
                                                         IsExecutingTransition = false;
                                                     },
                                                     () => !IsExecutingTransition, null, false, false));

        public Day1IntroViewModel(IPopupService popupService, IEventService eventService)
        {
            _popupService = popupService;
            _eventService = eventService;
        }

        /// <summary>
        /// Prepares this instance to show the tip at _currentBlurb and must be called before the
        /// view appears. blurbList must not be null, because its Count is read unconditionally. An
        /// empty list only sets CurrentBlurb to an empty string and leaves the other display
        /// properties at their defaults.
        /// </summary>
        public void Init(List<BlurbModel> blurbList,
            LayoutOptions verticalJustify,
            int _currentBlurb = 0,
            TextAlignment horizontalTextJustify = TextAlignment.Center,
            TextAlignment verticalTextJustify = TextAlignment.Center,
            IAsyncStateMachine<IComparable, IComparable> subMachineToUse = null,
            IComparable nextEvent = null)
        {
            currentBlurbIndex = _currentBlurb;

            HorizontalTextJustify = horizontalTextJustify;
            VerticalJustify = verticalJustify;
            VerticalTextJustify = verticalTextJustify;

            blurbs = blurbList;
            BlurbCount = blurbs.Count;
            // Position is used below to index into the list, so _currentBlurb must be within 0 to
            // Count - 1.
            Position = currentBlurbIndex;

            subMachineStates = subMachineToUse;
            // The default event is stored even when no sub-machine is given, so each following
            // popup receives a non-null event.
            eventToFire = nextEvent ?? BranelinShared.NTAStateEnums.StateEvent.NextState;

            if (blurbs.Count > 0)
            {
                // An image is drawn only when the tip supplies a non-empty SvgOverride, tinted
                // with the blue application resource colour.
                if (!string.IsNullOrEmpty(blurbs[Position].SvgOverride))
                {
                    blurbImage = blurbs[Position].SvgOverride;
                }
                if (!string.IsNullOrEmpty(blurbImage))
                {
                    SVGServices.LoadImage(blurbControl.SVGControl, blurbImage, (Color)Application.Current.Resources["branelin_blue"]);
                }

                IconHeight = new GridLength(0, GridUnitType.Auto);
                IconMargin = new Thickness(0, 0, 0, 20);

                CurrentSubHeader = blurbs[Position].Subheader ?? "";

                // The tip's markdown becomes HTML with emphasis extras enabled (strikethrough,
                // subscript, superscript, inserted and marked text). Null text is converted as an
                // empty string.
                MarkdownPipelineBuilder pipelineBuilder = new MarkdownPipelineBuilder();
                pipelineBuilder.UseEmphasisExtras().UsePreciseSourceLocation();
                MarkdownPipeline pipeline = pipelineBuilder.Build();
                CurrentBlurb = Markdown.ToHtml(blurbs[Position].Text ?? "", pipeline);

                // Tips without their own button label fall back to the default resource text.
                NextButtonText = blurbs[Position].NextActionText ?? AppResources.Blurb_DefaultNext;

                ShowBackArrow?.Invoke(_currentBlurb > 0);
            }
            else
            {
                CurrentBlurb = "";
            }
        }

        /// <summary>
        /// Pushes a popup for the following tip when one exists. On the last tip only a swipe
        /// (fromSwipe true) runs the continue command, so a plain call there does nothing.
        /// </summary>
        public async Task NextBlurb(bool fromSwipe = false)
        {
            if (currentBlurbIndex < blurbs.Count - 1)
            {
                await ShowBlurb(currentBlurbIndex + 1);
            }
            else if (fromSwipe)
            {
                _onNextCommand.Execute(null);
            }
        }

        /// <summary>
        /// Going back pops the top popup, which reveals the earlier tip's instance still lying
        /// beneath it on the stack.
        /// </summary>
        public async Task PreviousBlurb()
        {
                await _popupService.PopPopupAsync();
        }

        /// <summary>
        /// Resolves a fresh view through the container and initialises its bound view model, which
        /// must be a Day1IntroViewModel. It receives this instance's settings and the given index
        /// before the push.
        /// </summary>
        async Task ShowBlurb(int blurbIndex)
        {
            Day1IntroView day1 = AutoFacResolver.Resolve<Day1IntroView>();
            ((Day1IntroViewModel)day1.BindingContext).Init(blurbs, verticalJustify, blurbIndex, horizontalTextJustify, verticalTextJustify, subMachineStates, eventToFire);
            await _popupService.PushPopupAsync(day1);
        }

        #region IDisposable Support.
       public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }

        /// <summary>
        /// Nothing is released here. Overrides can extend this hook.
        /// </summary>
        protected virtual void Dispose (bool disposing)
        {
        }
        #endregion
    }
}
