/*
 * Shows and dismisses the app's dialogs, busy indicator and overlay pages on two separate stacks:
 * the Rg.Plugins.Popup stack (PopupNavigation.Instance) and the main page's navigation stack. Each
 * message and prompt method resolves a dialog control, pushes it, awaits the user's answer and
 * then pops the top popup, so it relies on its dialog still being on top when the answer arrives.
 * A single cached activity popup is reused across show and hide calls. Pages pushed through
 * PushPopupAsync or ShowPopupBlurb are tracked in _rootPopupView, so PopPopupAsync and PopAllPopup
 * can tell whether that overlay group is still on the navigation stack.
 */
using Appccelerate.StateMachine;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.ViewModels;
using RenneDex.Views;
using RenneDex.Views.GenericViews;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.Services
{
    public class PopupServices : IPopupService
    {
        /// <summary>
        /// Created on the first ShowActivityPopup call and then kept. Because the same instance is
        /// always reused, PopupStack.Contains and RemovePageAsync can find it.
        /// </summary>
        private ActivityPopupView activityPopupView;
        /// <summary>
        /// First page of the current overlay group on the main navigation stack, or null when no
        /// group is tracked. PushPopupAsync sets it only when it is empty, while ShowPopupBlurb
        /// always replaces it.
        /// </summary>
        private Page _rootPopupView;

        /// <summary>
        /// Same as the overload below, with no message text.
        /// </summary>
        public Task ShowActivityPopup(bool showBackSplash = false, bool opaqueBackground = false, bool forceOverride = false)
        {
            return ShowActivityPopup(null, showBackSplash, opaqueBackground, forceOverride);
        }

        // forceOverride shows it over other popups too.
        public async Task ShowActivityPopup(string message, bool showBackSplash = false, bool opaqueBackground = false, bool forceOverride = false)
        {
            if (activityPopupView == null)
            {
                activityPopupView = new ActivityPopupView(showBackSplash);
            }
            // Runs on every call, so a reused popup picks up the latest flags and message. The
            // constructor's showBackSplash takes effect only on the first call.
            activityPopupView.SetText(showBackSplash, opaqueBackground, message);

            // Pushes only when the popup stack is empty, or when forceOverride is set and this
            // instance is not already on the stack. If another popup is showing and forceOverride
            // is false, only the text changes and nothing is pushed.
            if (PopupNavigation.Instance.PopupStack.Count <= 0
                || (forceOverride && !PopupNavigation.Instance.PopupStack.Contains(activityPopupView)))
            {
                await PopupNavigation.Instance.PushAsync(activityPopupView, true).ConfigureAwait(true);
            }
        }

        public async Task HideActivityPopup()
        {
            try
            {
                if (activityPopupView != null)
                {
                    // Matches any ActivityPopupView by type, not this particular instance.
                    bool isAnyActivityPopupOpened = PopupNavigation.Instance.PopupStack.Any(s => s is ActivityPopupView);

                    if (isAnyActivityPopupOpened)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(activityPopupView);
                    }
                }
            }
            catch (Rg.Plugins.Popup.Exceptions.RGPopupStackInvalidException)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Uses a black title on a white background and no text entry. The returned bool is
        /// whatever the dialog reports for the button the user chose.
        /// </summary>
        public async Task<bool> DisplayMessage(string title, string errorMessage, string okButton = null, string cancelButton = null, bool fullScreen = false)
        {
            var dialog = AutoFacResolver.Resolve<DialogControl>();
            dialog.Init(title, Color.Black, Color.White, errorMessage, okButton, cancelButton, false, null, null, fullScreen);

            await PopupNavigation.Instance.PushAsync(dialog, true).ConfigureAwait(true);
            var result = await dialog.GetBoolResult().ConfigureAwait(true);
            await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(true);

            return result;
        }

        public async Task<bool> DisplaySmallMessage(string message, string okButton, string cancelButton, string title = null)
        {
            var dialog = AutoFacResolver.Resolve<SmallDialogControl>();
            dialog.Init(message, okButton, cancelButton, title);

            await PopupNavigation.Instance.PushAsync(dialog, true).ConfigureAwait(true);
            var result = await dialog.GetBoolResult().ConfigureAwait(true);
            await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(true);

            return result;
        }

        public async Task<bool> DisplaySmallMessageWithImage(string message, string okButton, string cancelButton, string svgPath, string title = null)
        {
            var dialog = AutoFacResolver.Resolve<SmallDialogControlWithImage>();
            dialog.Init(message, okButton, cancelButton, title, svgPath);

            await PopupNavigation.Instance.PushAsync(dialog, true).ConfigureAwait(true);
            var result = await dialog.GetBoolResult().ConfigureAwait(true);
            await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(true);

            return result;
        }

        /// <summary>
        /// Same flow as the first DisplayMessage, but the caller picks the title colors and the
        /// title and message styles passed to Init.
        /// </summary>
        public async Task<bool> DisplayMessage(string title, Color titleColor, Color titleBackgroundColor, string errorMessage, string okButton, string cancelButton, bool fullScreen = false, Style titleStyle = null, Style messageStyle = null, Style okButtonStyle = null, Style cancelButtonStyle = null)
        {
            var dialog = AutoFacResolver.Resolve<DialogControl>();
            dialog.Init(title, titleColor, titleBackgroundColor, errorMessage, okButton, cancelButton, false, null, null, fullScreen, false, titleStyle, messageStyle);

            await PopupNavigation.Instance.PushAsync(dialog, true).ConfigureAwait(true);
            var result = await dialog.GetBoolResult().ConfigureAwait(true);
            await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(true);

            return result;
        }

        /// <summary>
        /// The true argument turns on the dialog's entry field, and a null keyboard falls back to
        /// Keyboard.Default. GetResult yields a PromptResult rather than a bool.
        /// </summary>
        public async Task<PromptResult> DisplayPrompt(string title, string message, string placeholder, string okButton, string cancelButton, Keyboard keyboard = null, bool fullScreen = false, bool forceEntry = false)
        {
            var dialog = AutoFacResolver.Resolve<DialogControl>();
            dialog.Init(title, Color.Black, Color.White, message, okButton, cancelButton, true, placeholder, keyboard ?? Keyboard.Default, fullScreen, forceEntry);

            await PopupNavigation.Instance.PushAsync(dialog, true).ConfigureAwait(true);
            var result = await dialog.GetResult().ConfigureAwait(true);
            await PopupNavigation.Instance.PopAsync(true).ConfigureAwait(true);

            return result;
        }

        /// <summary>
        /// Does nothing when no group is tracked. Otherwise it pops one page and stops tracking
        /// once the root's Id is gone from the stack. For example, with [Main, Blank, Blurb] and
        /// Blurb as root, one call removes Blurb and clears the field.
        /// </summary>
        public async Task PopPopupAsync()
        {
            if (_rootPopupView is null)
            {
                return;
            }

            await Application.Current.MainPage.Navigation.PopAsync();

            var rootPopupClosed = Application.Current.MainPage.Navigation.NavigationStack.All(x => x.Id != _rootPopupView.Id);
            if (rootPopupClosed)
            {
                _rootPopupView = null;
            }
        }

        /// <summary>
        /// Only the first page pushed while nothing is tracked becomes the root; later pages stack
        /// above it.
        /// </summary>
        public async Task PushPopupAsync(Page view)
        {
            if (_rootPopupView is null)
            {
                _rootPopupView = view;
            }

            await Application.Current.MainPage.Navigation.PushAsync(view);
        }

        public async Task ShowPopupAsync(Rg.Plugins.Popup.Pages.PopupPage view)
        {
            await PopupNavigation.Instance.PushAsync(view);
        }

        /// <summary>
        /// When the tracked root is still on the navigation stack, removes every page of pageType,
        /// which defaults to BlurbPopupView. The tracking is cleared either way.
        /// </summary>
        public void PopAllPopup(Type pageType = null)
        {
            if (pageType == null)
            {
                pageType = typeof(BlurbPopupView);
            }
            if (_rootPopupView != null && Application.Current.MainPage.Navigation.NavigationStack.Any(x => x.Id == _rootPopupView.Id))
            {
                // Walks from the top down to index 1, so the bottom page is never removed. Going
                // backward keeps the remaining indices valid as pages are removed.
                for (var i = Application.Current.MainPage.Navigation.NavigationStack.Count - 1; i > 0; i--)
                {
                    var page = Application.Current.MainPage.Navigation.NavigationStack[i];
                    if (page.GetType() == pageType)
                    {
                        Application.Current.MainPage.Navigation.RemovePage(page);
                    }
                }
            }
            _rootPopupView = null;
        }

        public async Task ShowSharing()
        {
            var view = AutoFacResolver.Resolve<SharePopupView>();
            // The view model is initialized before the push, so the view appears with its content
            // already loaded.
            await view.ViewModel.Initialize();
            await PopupNavigation.Instance.PushAsync(view, true);
        }

        public async Task ShowComponents(string title, IReadOnlyList<LocalizedTextComponent> components, string backdropColor)
        {
            var view = AutoFacResolver.Resolve<ComponentSmallView>();

            view.ViewModel.Init(title, components, backdropColor);
            await PopupNavigation.Instance.PushAsync(view, true);
        }

        public async Task ShowPopupBlurb(List<BlurbModel> blurbs, string blurbIcon, IAsyncStateMachine<IComparable, IComparable> subMachineStates, StateEvent eventToFire = StateEvent.NextState, int currentIndex = 0, EventHandler eventHandler = null, TextAlignment justify = TextAlignment.Center, bool useBlankBackground = true, Dictionary<string, object> onShowEventData = null, Dictionary<string, object> onCloseEventData = null)
        {
            var blurbPopupView = AutoFacResolver.Resolve<BlurbPopupView>();
            ((BlurbPopupViewModel)blurbPopupView.BindingContext).Init(blurbs, blurbIcon, subMachineStates, eventToFire, currentIndex, eventHandler, justify, onShowEventData, onCloseEventData);

            // The background is pushed before the blurb so that it sits beneath it.
            if (useBlankBackground)
            {
                //Blur Page should always present first for popup in the popup
                await Application.Current.MainPage.Navigation.PushAsync(new BlankBackgroundPopup());
            }

            // Replaces any tracked root, so later PopPopupAsync or PopAllPopup calls act on this
            // blurb group.
            _rootPopupView = blurbPopupView;
            await Application.Current.MainPage.Navigation.PushAsync(_rootPopupView);
        }

        public async Task ShowNextGenBlurb(List<BlurbModel> blurbs)
        {
            // The logo is loaded once and shared by every blurb page in the loop.
            var svg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.branelin-logo-moss.svg");
            foreach (var blurb in blurbs)
            {
                // Each blurb gets its own completion source, handed to the view. The loop moves on
                // only when the view completes it, so blurbs appear one at a time in list order.
                // If it is never completed, this method never returns.
                var tcs = new TaskCompletionSource<bool>();
                // A null or empty NextActionText falls back to the localized "Next" text.
                var nextActionText = string.IsNullOrEmpty(blurb.NextActionText)
                    ? Strings.AppResources.Next
                    : blurb.NextActionText;

                var content = AutoFacResolver.Resolve<GenericSimpleView>();
                content.Init(svg, blurb.Subheader, blurb.Text, nextActionText, null, null, tcs);
                content.Parent = null;

                await Application.Current.MainPage.Navigation.PushAsync(content);
                await tcs.Task;
            }
        }

        public async Task ShowModal(string titleText, View view)
        {
            var modal = AutoFacResolver.Resolve<ModalView>();
            var viewModel = (ModalViewModel)modal.BindingContext;
            viewModel.TitleText = titleText;
            viewModel.ModalScrollView.Content = view;
            // Pops twice to remove the modal and then the BlankBackgroundPopup beneath it,
            // matching the two pushes below. ShowModal itself returns after the pushes, not after
            // OK is tapped.
            viewModel.OnOkTapped += async (obj, args) =>
            {
                await PopupNavigation.Instance
                .PopAsync()
                .ConfigureAwait(true);

                await PopupNavigation.Instance
                .PopAsync()
                .ConfigureAwait(true);
            };

            await PopupNavigation.Instance.PushAsync(new BlankBackgroundPopup(), true).ConfigureAwait(true);
            await PopupNavigation.Instance.PushAsync(modal, true).ConfigureAwait(true);
        }

        public async Task ShowNoInternet(InternetConnectionViewModel.LocalState state)
        {
            var view = AutoFacResolver.Resolve<InternetConnectionView>();
            var vm = view?.BindingContext as InternetConnectionViewModel;

            // Returns without showing anything if the view can't be resolved or its BindingContext
            // is not an InternetConnectionViewModel.
            if (vm is null)
            {
                return;
            }

            vm.SetState(state);

            // Clears every Rg popup so none stays layered over the page pushed next.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync().ConfigureAwait(true);
            }

            // The push is not awaited, and if App or its MainPage resolves to null nothing is
            // pushed. The method completes when vm.Continue() does.
            AutoFacResolver.Resolve<App>()?.MainPage?.Navigation?.PushAsync(view);
            await vm.Continue().ConfigureAwait(true);
        }
    }
}
