/*
 * Prepares the day-one exercise preview screen. InitializeAsync draws the exercise picture into
 * the given SVG control, loads the instruction icon, stores the exercise, and adds one numbered
 * row per exercise hint to InstructionsLayout. The Continue command logs a tracking event and
 * fires NextState on the intro sub-machine with the same exercise.
 */
using RenneDex.Controls;
using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine.Training.Onboarding;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using RenneDex.DataAccess.Models;

namespace RenneDex.ViewModels.Training.Onboarding
{
    public class Day1PreviewViewModel : ViewModel, IDisposable
    {
        #region Fields
        private readonly TrainingIntroStateMachine _trainingIntroStateMachine;

        private Exercise _exercise;
        private string _instructionSvg;
        #endregion

        #region Events

        #endregion

        #region Bindable Properties
        /// <summary>
        /// Supplied by the view; InitializeAsync adds rows and labels to it, so it must be set
        /// before that call.
        /// </summary>
        public Grid InstructionsLayout { get; set; }

        #endregion

        #region Constructors
        public Day1PreviewViewModel(BranelinCloudAPI branelinCloudApi, TrainingIntroStateMachine trainingIntroStateMachine) : base(branelinCloudApi)
        {
            _trainingIntroStateMachine = trainingIntroStateMachine;
        }
        #endregion

        #region Methods

        /// <summary>
        /// A non-empty SvgImage is drawn directly, tinted with the branelin_blue application
        /// resource, which is read through the indexer and so must exist. Otherwise the animation
        /// is loaded from the database by ExerciseCode.
        /// </summary>
        public async Task InitializeAsync(Exercise exercise, SVGControl svgControl)
        {
            // Resolved on every call, though only the database branch uses it.
            var repo = AutoFacResolver.Resolve<BranelinRepository>();
            if (!string.IsNullOrEmpty(exercise.SvgImage))
            {
                SVGServices.LoadImage(svgControl, exercise.SvgImage, (Color)Application.Current.Resources["branelin_blue"]);
            }
            else
            {
                await SVGServices.LoadAnimationFromDbAsync(svgControl, exercise.ExerciseCode, repo).ConfigureAwait(true);
            }

            InstructionSvg = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.PaperEdit.svg").ConfigureAwait(true);
            // Exercise is set only after both SVG loads have finished.
            Exercise = exercise;

            // If the OnboardingDualTaskPreviewInstruction style is not found, no hint rows are
            // added, but the view event is still tracked.
            var resourceLoaded = Application.Current.Resources.TryGetValue("OnboardingDualTaskPreviewInstruction", out var resource);

            if (resourceLoaded)
            {
                var instructionStyle = (Style)resource;

                // Adds one row per hint; for example, three hints give rows numbered "1.", "2."
                // and "3.", and an empty list adds none. Each call appends after any existing
                // rows.
                for (int i = 0; i < exercise.ExerciseHints.Count; i++)
                {
                    var bulletLabel = new DefaultBranelinLabel
                    {
                        Style = instructionStyle,
                        HorizontalOptions = LayoutOptions.Fill,
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalOptions = LayoutOptions.Fill,
                        Text = $"{i + 1}."
                    };
                    // Column 0 holds the end-aligned number and column 1 holds the hint text; both
                    // labels share row i.
                    Grid.SetColumn(bulletLabel, 0);
                    Grid.SetRow(bulletLabel, i);

                    var instructionLabel = new DefaultBranelinLabel
                    {
                        Style = instructionStyle,
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = exercise.ExerciseHints[i]
                    };
                    Grid.SetColumn(instructionLabel, 1);
                    Grid.SetRow(instructionLabel, i);

                    InstructionsLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    InstructionsLayout.Children.Add(bulletLabel);
                    InstructionsLayout.Children.Add(instructionLabel);
                }
            }

            DependencyService.Get<ICleverTapService>()
                            .TrackEvent("Viewed Day 1 Exercise Instruction");
        }

        private async Task ContinueAsync()
        {
            DependencyService.Get<ICleverTapService>()
                            .TrackEvent("Tapped Day 1 Exercise Instruction Continue");
            // The exercise is passed as the event argument so the next state receives the same
            // exercise.
            await _trainingIntroStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState, Exercise).ConfigureAwait(true);
        }

        #endregion

        #region Binding Properties
        public Exercise Exercise
        {
            get => _exercise;
            private set => Set(ref _exercise, value);
        }

        public string InstructionSvg
        {
            get => _instructionSvg;
            private set => Set(ref _instructionSvg, value);
        }

        /// <summary>
        /// A new Command is created on each read of this property, and it has no CanExecute
        /// condition.
        /// </summary>
        public ICommand ContinueButtonCommand
            => new Command(async () => await ContinueAsync());
        #endregion

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
