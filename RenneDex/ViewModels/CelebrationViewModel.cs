/*
 * Drives the celebration screen. When the celebration state machine raises its event, the handler
 * draws the logo into the bound SVG control and builds a header that greets the user by first name
 * from the data cache. NextCommand then fires NextState on the same sub-machine to move on. The
 * control has to be assigned before the event fires, because the handler draws into whatever
 * _svgControl holds at that moment.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.Controls;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using Xamarin.Forms;
using RenneDex.Strings;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// ViewModel for Celebration Page
    /// </summary>
    public class CelebrationViewModel : ViewModel, IDisposable
    {
        public ICommand NextCommand
        {
            get
            {
                // Each read of the property builds a new AsyncCommand that fires NextState on the
                // celebration sub-machine.
                return new AsyncCommand(async () =>
                    await _celebrationStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState));
            }
        }

        private readonly CelebrationStateMachine _celebrationStateMachine;
        private readonly IDataCache _dataCache;

        private SVGControl _svgControl;
        public SVGControl SVGControl { get => _svgControl; set => Set(ref _svgControl, value); }

        private string _header;
        public string Header { get => _header; set => Set(ref _header, value); }

        public string Text => AppResources.Celebration_Text;
        public string NextText => AppResources.Celebration_NextButton;

        /// <summary>
        /// Constructor #1
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="dataCache"></param>
        public CelebrationViewModel(CelebrationStateMachine stateMachine, IDataCache dataCache)
        {
            _dataCache = dataCache;

            if (stateMachine != null)
            {
                stateMachine.OnCelebrationState += StateMachine_OnCelebrationState;
                _celebrationStateMachine = stateMachine;
            }
        }

        private void StateMachine_OnCelebrationState(object sender, EventArgs e)
        {
            // Tints the logo with the branelin_blue application resource, and the cast needs that
            // resource to be a Color.
            SVGServices.LoadImageFromFile(_svgControl, "RenneDex.Graphics.branelin-logo-moss.svg", (Color)Application.Current.Resources["branelin_blue"]);
            // Title-casing uses the current culture, while the format uses the invariant culture.
            // For example "anna maria" becomes "Anna Maria", but an all-uppercase "ANNA" is left
            // unchanged by ToTitleCase.
            Header = String.Format(CultureInfo.InvariantCulture, AppResources.Celebration_Header, CultureInfo.CurrentCulture.TextInfo.ToTitleCase(_dataCache.Me.FirstName));
        }


        #region IDisposable Support
        /// <summary>
        /// Releases the event handlers
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the handler so the celebration state machine no longer calls into this
                // view model.
                if (_celebrationStateMachine != null)
                    _celebrationStateMachine.OnCelebrationState -= StateMachine_OnCelebrationState;
            }
        }

        /// <summary>
        /// Dispose handlers
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
