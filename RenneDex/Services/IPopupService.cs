/*
 * Lists the popup operations as awaitable methods, so a caller can wait on each dialog. The four
 * message dialogs return a bool and the prompt returns a PromptResult. PopAllPopup is the only
 * synchronous member.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Appccelerate.StateMachine;
using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.ViewModels;
using Xamarin.Forms;
using static RenneDex.BranelinShared.NTAStateEnums;

namespace RenneDex.Services
{
    /// <summary>
    /// The popups, dialogs and activity indicator the screens open; PopupServices implements it.
    /// </summary>
    public interface IPopupService
    {
        /// <summary>
        /// There are two overloads; the second adds a message. Both take the same three optional
        /// flags, each false by default.
        /// </summary>
        Task ShowActivityPopup(bool showBackSplash = false, bool opaqueBackground = false, bool forceOverride = false);
        Task ShowActivityPopup(string message, bool showBackSplash = false, bool opaqueBackground = false, bool forceOverride = false);
        Task HideActivityPopup();
        Task<bool> DisplayMessage(string title, string errorMessage, string okButton = null, string cancelButton = null, bool fullScreen = false);
        /// <summary>
        /// Here okButton and cancelButton must be given, and the optional title comes last. The
        /// image variant below also takes an SVG path.
        /// </summary>
        Task<bool> DisplaySmallMessage(string message, string okButton, string cancelButton, string title = null);
        Task<bool> DisplaySmallMessageWithImage(string message, string okButton, string cancelButton, string svgPath, string title = null);
        /// <summary>
        /// This DisplayMessage overload adds title colours and optional styles for the title, the
        /// message and both buttons. Unlike the short overload, its buttons have no default.
        /// </summary>
        Task<bool> DisplayMessage(string title, Color titleColor, Color titleBackgroundColor, string errorMessage, string okButton, string cancelButton, bool fullScreen = false, Style titleStyle = null, Style messageStyle = null, Style okButtonStyle = null, Style cancelButtonStyle = null);
        Task<PromptResult> DisplayPrompt(string title, string message, string placeholder, string okButton, string cancelButton, Keyboard keyboard = null, bool fullScreen = false, bool forceEntry = false);
        Task PopPopupAsync();
        Task PushPopupAsync(Page view);
        /// <summary>
        /// Takes an Rg.Plugins.Popup page, whereas PushPopupAsync accepts any Xamarin.Forms Page.
        /// </summary>
        Task ShowPopupAsync(Rg.Plugins.Popup.Pages.PopupPage view);
        void PopAllPopup(Type pageType = null);
        Task ShowSharing();
        Task ShowComponents(string title, IReadOnlyList<LocalizedTextComponent> components, string backdropColor);
        /// <summary>
        /// Besides the blurbs and icon, it takes a state machine and a StateEvent, NextState unless
        /// given. It starts at index 0 by default and accepts optional data dictionaries for the
        /// show and close moments.
        /// </summary>
        Task ShowPopupBlurb(List<BlurbModel> blurbs, string blurbIcon, IAsyncStateMachine<IComparable, IComparable> subMachineStates, StateEvent eventToFire = StateEvent.NextState, int currentIndex = 0, EventHandler eventHandler = null, TextAlignment justify = TextAlignment.Center, bool useBlankBackground = true, Dictionary<string, object> onShowEventData = null, Dictionary<string, object> onCloseEventData = null);
        Task ShowNextGenBlurb(List<BlurbModel> blurbs);
        Task ShowModal(string titleText, View view);
        Task ShowNoInternet(InternetConnectionViewModel.LocalState state);
    }
}
