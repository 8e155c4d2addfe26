/*
 * Drives an exercise preview screen. LoadAnimation takes the title and instructions from
 * DataService.CurrentExercise, loads the animation into SVGControl, and then decides whether the
 * extra button is shown and whether it opens notes or replays the animation. ReplayCommand acts on
 * the buttonType that LoadAnimation last chose. SVGControl must be assigned before LoadAnimation
 * or ReplayAnimation runs, and SetStateMachineStates must supply a machine before OnOKCommand
 * fires, because the field starts null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Appccelerate.StateMachine;

using RenneDex.Controls;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.Repositories;
using RenneDex.StateMachine;
using System.Collections.Generic;
using RenneDex.AppTracking;
using RenneDex.Models.BuiltIn;
using System.Text;
using RenneDex.Strings;

using Xamarin.Forms;
using RenneDex.DataAccess.Models;

namespace RenneDex.ViewModels
{
    public class ExercisePreviewViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Stays null until SetStateMachineStates gets a non-null machine, and OnOKCommand
        /// dereferences it without a check.
        /// </summary>
        IAsyncStateMachine<IComparable, IComparable> subMachineStates = null;
        readonly BranelinRepository branelinRepository;
        readonly IEventService _eventService;

        enum ButtonType
        {
            Replay,
            ShowNotes
        }
        /// <summary>
        /// Holds Replay, the first enum value, until LoadAnimation picks a type.
        /// </summary>
        ButtonType buttonType;
        string exerciseTitle;
        string instructions;
        string replayOrNotes;
        bool showReplayButton;
        /// <summary>
        /// The getter builds a new Command on every read.
        /// </summary>
        public ICommand ReplayCommand => new Command(async () =>
        {
            if (buttonType == ButtonType.ShowNotes)
            {
                _eventService.TrackEvent("Show Notes", new Dictionary<string, string>{ { "USERID", DataService.Me?.Id } });
                // Each hint becomes a bullet followed by a blank line, and TrimEnd strips the
                // final blank lines; hints "A" and "B" give "• A", an empty line, then "• B".
                var notesStringBuilder = new StringBuilder();
                Exercise thisExercise = DataService.CurrentExercise;
                foreach (string note in thisExercise.ExerciseHints)
                {
                    notesStringBuilder.Append("• ");
                    notesStringBuilder.AppendLine(note);
                    notesStringBuilder.AppendLine();
                }
                BlurbModel bullet1 = new BlurbModel
                {
                    Text = notesStringBuilder.ToString().TrimEnd()
                };
                // Shows the notes next to the exercise image and hands ReplayEvent to the popup
                // service as its event handler.
                await PopupServices.ShowPopupBlurb(new List<BlurbModel> { bullet1 }, thisExercise.SvgImage,
                null, NTAStateEnums.StateEvent.NextState, 0, new EventHandler(ReplayEvent));
            }
            else
            {
                _eventService.TrackEvent("Replay Animation", new Dictionary<string, string>{ { "USERID", DataService.Me?.Id } });
                ReplayAnimation();
            }
        });

        public ICommand OnOKCommand => new Command(async () =>
        {
            // In demo mode OK fires Tutorial instead of NextState.
            if (DataService.HasDemoMode)
            {
                await subMachineStates.Fire(NTAStateEnums.StateEvent.Tutorial).ConfigureAwait(true);
            }
            else
            {
                await subMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            }
        });

        public SVGControl SVGControl { get; set; }
        public string ExerciseTitle
        {
            get => exerciseTitle;
            set => Set(ref exerciseTitle, value);
        }
        public string Instructions
        {
            get => instructions;
            set => Set(ref instructions, value);
        }
        public string ReplayOrNotes
        {
            get => replayOrNotes;
            set => Set(ref replayOrNotes, value);
        }
        public bool ShowReplayButton
        {
            get => showReplayButton;
            set => Set(ref showReplayButton, value);
        }
        public string NextButtonText => AppResources.ExercisePreview_NextButton;

        public ExercisePreviewViewModel(BranelinRepository branelinRepository, IEventService eventService, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            this.branelinRepository = branelinRepository;
            _eventService = eventService;
        }

        public void SetStateMachineStates(IAsyncStateMachine<IComparable, IComparable> subMachineStates)
        {
            // A null argument is ignored, so any machine set earlier is kept.
            if (subMachineStates != null)
            {
                this.subMachineStates = subMachineStates;
            }
        }

        public void ReplayAnimation()
        {
            // Rewinds to the first frame so a replay starts from the beginning, not from where the
            // last run stopped.
            SVGControl.FirstFrame();
            SVGControl.PlayAnimation();
        }

        /// <summary>
        /// Because the method is async void, callers can't await it or catch its exceptions. A null
        /// or empty code changes nothing and leaves the previous title, instructions and button
        /// state in place.
        /// </summary>
        public async void LoadAnimation(string exerciseCode)
        {
            if (!string.IsNullOrEmpty(exerciseCode))
            {
                Exercise thisExercise = DataService.CurrentExercise;
                ExerciseTitle = thisExercise.DisplayName;
                Instructions = thisExercise.Description;
                await SVGServices.LoadAnimationFromCurrentOrDB(SVGControl, exerciseCode, branelinRepository).ConfigureAwait(true);

                bool isPCIStandUp = exerciseCode.StartsWith(PhysicalCheckInStandUp, StringComparison.InvariantCultureIgnoreCase);

                // The first matching rule wins: a tandem-stand code always hides the button. Hints
                // show Notes unless the code is a stand-up one. Otherwise Replay appears only when
                // the animation has more than one frame. Hidden cases leave buttonType and
                // ReplayOrNotes as they were.
                if (exerciseCode.StartsWith(PhysicalCheckInTandemStand, StringComparison.InvariantCultureIgnoreCase))
                {
                    ShowReplayButton = false;
                }
                else if (thisExercise.ExerciseHints != null && thisExercise.ExerciseHints.Count > 0 && !isPCIStandUp)
                {
                    ShowReplayButton = true;
                    ReplayOrNotes = AppResources.Exercise_ShowNotes;
                    buttonType = ButtonType.ShowNotes;
                }
                else if (SVGControl.GetTotalFrames() > 1)
                {
                    ShowReplayButton = true;
                    ReplayOrNotes = AppResources.Exercise_Replay;
                    buttonType = ButtonType.Replay;
                }
                else
                {
                    ShowReplayButton = false;
                }
            }
        }

        public void ReplayEvent(object sender, EventArgs e)
        {
            ReplayAnimation();
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds nothing to release, so disposing only suppresses finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
