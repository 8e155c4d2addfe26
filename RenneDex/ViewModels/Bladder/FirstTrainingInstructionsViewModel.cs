/*
 * Runs a three-phase first-training walkthrough: an intro, a list of instruction steps, then an
 * outro. InitAsync must run first: it fetches user settings, picks male or female graphics and a
 * nine-step list, clears NeedsInit and re-evaluates ContinueCommand, which stays disabled until
 * then. ContinueCommand moves forward through phases and steps, and OnBackClicked moves backward.
 * Both go through async setters that raise property change and then await the StepChanged callback
 * so the page can redraw. Continuing from the outro marks completion in the data cache, raises
 * FirstTimeInstructionsCompleted and pops the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Bladder
{
    public class FirstTrainingInstructionsViewModel : ViewModel
    {
        /// <summary>
        /// Phases move forward Intro, Instruction, Outro on Continue and one phase back on Back,
        /// except that Back from the intro is not handled here.
        /// </summary>
        public enum ViewPhase
        {
            Intro,
            Instruction,
            Outro
        }
        
        private readonly IDataCache _dataCache;
        private readonly BranelinCloudAPI _cloudApi;

        /// <summary>
        /// Stays null until InitAsync assigns it, so no step navigation may happen before init; the
        /// command's canExecute enforces this for Continue.
        /// </summary>
        private IReadOnlyList<InstructionStep> _instructionSteps;

        private double _currentProgress;

        private ViewPhase _currentViewPhase;
        private InstructionStep _currentStep;
        private string _anatomySvgContents;
        private string _anatomyAnimationReference;
        /// <summary>
        /// Index into _instructionSteps; it only has meaning in the Instruction phase and is kept
        /// unchanged while the view sits in the intro or outro.
        /// </summary>
        private int _currentStepIndex;
        private string _outroHeader;
        private string _outroText;
        /// <summary>
        /// Position on a 0 to 12 progress scale that is separate from the step index;
        /// CurrentProgress is derived from it.
        /// </summary>
        private int _currentProgressStep;
        private bool _needsInit = true;

        // ViewModels don't know about View elements, so we need to find some other way to react to changing instruction steps
        // and call the FirstTrainingInstructionsPage specific ShowCurrentView()
        // so the ViewModel can react to changed property, and the Page to changed instruction step
        public Func<Task> StepChanged;
        
        /// <summary>
        /// Raised once, when Continue is pressed in the outro, after the completion flag is stored
        /// and before the page is popped.
        /// </summary>
        public Action FirstTimeInstructionsCompleted;

        public FirstTrainingInstructionsViewModel(IDataCache dataCache, BranelinCloudAPI cloudApi)
        {
            _dataCache = dataCache;
            _cloudApi = cloudApi;
            // The canExecute lambda reads NeedsInit, so the button stays disabled until InitAsync
            // clears the flag and calls ChangeCanExecute.
            ContinueCommand = new AsyncCommand<object>(ExecuteContinueCommandAsync, _ => !NeedsInit);

            _currentViewPhase = ViewPhase.Intro;
        }
        
        private int CurrentStepIndex => _currentStepIndex;

        /// <summary>
        /// Out-of-range values are ignored, leaving the index, step and progress unchanged; with
        /// nine steps, a value of 9 or -1 does nothing. The step is set, and StepChanged awaited,
        /// before the progress value moves.
        /// </summary>
        private async Task SetCurrentStepIndexAsync(int value)
        {
            if (value >= 0 && value < _instructionSteps.Count)
            {
                _currentStepIndex = value;
                await SetCurrentStepAsync(_instructionSteps[_currentStepIndex]);

                // The progress indicator doesn't follow exactly the actual instruction steps
                // It has some different longer steps
                CurrentProgressStep = CurrentStep.ProgressStep;
            }
        }
        
        /// <summary>
        /// Clamps to 0..12 and stores the fraction in CurrentProgress; for example 8 gives 8/12 ≈
        /// 0.667, 15 is clamped to 12 giving 1.0, and -3 gives 0.
        /// </summary>
        private int CurrentProgressStep
        {
            get => _currentProgressStep;
            set
            {
                _currentProgressStep = Math.Max(Math.Min(value, 12), 0);
                CurrentProgress = _currentProgressStep / 12d;
            }
        }
        
        public bool NeedsInit
        {
            get => _needsInit;
            private set => Set(ref _needsInit, value);
        }

        public ViewPhase CurrentViewPhase => _currentViewPhase;

        /// <summary>
        /// Entering the intro resets progress to step 1 (1/12 ≈ 0.083); the instruction and outro
        /// phases keep whatever progress the current step set.
        /// </summary>
        private async Task SetCurrentViewPhaseAsync(ViewPhase value)
        {
            Set(ref _currentViewPhase, value, nameof(CurrentViewPhase));

            if (_currentViewPhase == ViewPhase.Intro)
                CurrentProgressStep = 1;
            
            // Reading the delegate into a local means the same instance is both null-checked and
            // invoked; a missing handler, or one that returns a null task, skips the await.
            Func<Task> method = StepChanged;
            Task task = method != null ? method() : null;
            if (task != null)
                await task;
        }

        /// <summary>
        /// Null settings, or any preference other than Male, fall through to the female graphics
        /// and texts.
        /// </summary>
        public async Task InitAsync()
        {
            var settings = await _cloudApi.GetUserSettings(_dataCache.Token);

            // Cleared before the graphics load, but the command only re-queries canExecute at the
            // end of this method, so Continue stays disabled until the step list exists.
            NeedsInit = false;

            if (settings?.BladderAnatomicalPreference == BranelinCloudAPI.Gender.Male)
            {
                AnatomySvgContents = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.pelvic_floor_male.svg");
                AnatomyAnimationReference = "Graphics.pelvic_floor_male.json";
                
                // Progress values are non-decreasing (2,4,6,8,10,10,11,11,12); steps five and six
                // share 10, and seven and eight share 11, so the bar holds still between them. The
                // YesNo steps sit at indices 4, 6 and 8.
                _instructionSteps = new List<InstructionStep>()
                {
                    new InstructionStep(
                        mainText: AppResources.Bladder_FirstTimeInstructions_Step1_Male,
                        progressStep: 2),

                    new InstructionStep(
                        mainText: AppResources.Bladder_FirstTimeInstructions_Step2,
                        progressStep: 4),

                    new InstructionStep(
                        mainText: AppResources.Bladder_FirstTimeInstructions_Step3,
                        progressStep: 6),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step4_Male,
                        progressStep: 8,
                        graphicType: InstructionStep.GraphicTypeEnum.Animation),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step5,
                        progressStep: 10,
                        subText: AppResources.Bladder_FirstTimeInstructions_Prompt,
                        graphicType: InstructionStep.GraphicTypeEnum.Animation,
                        answerOptions: InstructionStep.AnswerOptionsEnum.YesNo),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step6,
                        subHeaderText: AppResources.Bladder_FirstTimeInstructions_Step6_SubHeader,
                        progressStep: 10,
                        graphicType: InstructionStep.GraphicTypeEnum.None),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step7_Male,
                        progressStep: 11,
                        subText: AppResources.Bladder_FirstTimeInstructions_Prompt,
                        graphicType: InstructionStep.GraphicTypeEnum.Animation,
                        answerOptions: InstructionStep.AnswerOptionsEnum.YesNo),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step8,
                        subHeaderText: AppResources.Bladder_FirstTimeInstructions_Step8_SubHeader,
                        progressStep: 11,
                        graphicType: InstructionStep.GraphicTypeEnum.None),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step9,
                        progressStep: 12,
                        subText: AppResources.Bladder_FirstTimeInstructions_Prompt,
                        graphicType: InstructionStep.GraphicTypeEnum.Animation,
                        answerOptions: InstructionStep.AnswerOptionsEnum.YesNo),
                }.ToArray();
            }
            else
            {
                AnatomySvgContents = await SVGServices.LoadFromResourceAsync("RenneDex.Graphics.pelvic_floor_female.svg");
                AnatomyAnimationReference = "Graphics.pelvic_floor_female.json";
                
                // Same order, progress values and answer types as the male list; only the texts of
                // steps one, four and seven and the graphics differ.
                _instructionSteps = new List<InstructionStep>()
                {
                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step1_Female,
                        progressStep: 2),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step2,
                        progressStep: 4),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step3,
                        progressStep: 6),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step4_Female,
                        progressStep: 8,
                        graphicType: InstructionStep.GraphicTypeEnum.Animation),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step5,
                        progressStep: 10,
                        subText: AppResources.Bladder_FirstTimeInstructions_Prompt,
                        graphicType: InstructionStep.GraphicTypeEnum.Animation,
                        answerOptions: InstructionStep.AnswerOptionsEnum.YesNo),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step6,
                        subHeaderText: AppResources.Bladder_FirstTimeInstructions_Step6_SubHeader,
                        progressStep: 10,
                        graphicType: InstructionStep.GraphicTypeEnum.None),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step7_Female,
                        progressStep: 11,
                        subText: AppResources.Bladder_FirstTimeInstructions_Prompt,
                        graphicType: InstructionStep.GraphicTypeEnum.Animation,
                        answerOptions: InstructionStep.AnswerOptionsEnum.YesNo),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step8,
                        subHeaderText: AppResources.Bladder_FirstTimeInstructions_Step8_SubHeader,
                        progressStep: 11,
                        graphicType: InstructionStep.GraphicTypeEnum.None),

                    new InstructionStep(mainText: AppResources.Bladder_FirstTimeInstructions_Step9,
                        progressStep: 12,
                        subText: AppResources.Bladder_FirstTimeInstructions_Prompt,
                        graphicType: InstructionStep.GraphicTypeEnum.Animation,
                        answerOptions: InstructionStep.AnswerOptionsEnum.YesNo),
                }.ToArray();
            }

            (ContinueCommand as AsyncCommand<object>)?.ChangeCanExecute();
        }

        /// <summary>
        /// Runs the whole forward flow; its result depends on the phase, the current step's answer
        /// type and the command parameter.
        /// </summary>
        private async Task ExecuteContinueCommandAsync(object commandParameter)
        {
            switch (CurrentViewPhase)
            {
                case ViewPhase.Intro:
                    // The index is set before the phase changes, so CurrentStep is already valid
                    // when the page reacts to the phase switch; StepChanged is awaited once for
                    // each call.
                    await SetCurrentStepIndexAsync(0);
                    await SetCurrentViewPhaseAsync(ViewPhase.Instruction);
                    break;
                // The Yes branch matches only a boxed bool true. For example, true on index 4
                // jumps straight to the "felt" outro, false on index 4 moves to index 5, and false
                // or a non-bool on index 8 gives the "not felt" outro.
                case ViewPhase.Instruction:
                    // Last step also has a Yes/No answer, where No is treated as "don't know" and basically the same
                    // as Continue
                    if (CurrentStep.AnswerOptions == InstructionStep.AnswerOptionsEnum.YesNo &&
                        commandParameter is bool parameter && parameter)
                    {
                        OutroHeader = AppResources.Bladder_FirstTimeInstructions_Outro_Header_Felt;
                        OutroText = AppResources.Bladder_FirstTimeInstructions_Outro_Body_Felt;
                        await SetCurrentViewPhaseAsync(ViewPhase.Outro);
                    }
                    else if (CurrentStepIndex < _instructionSteps.Count - 1)
                    {
                        await SetCurrentStepIndexAsync(CurrentStepIndex + 1);
                    }
                    else
                    {
                        OutroHeader = AppResources.Bladder_FirstTimeInstructions_Outro_Header_NotFelt;
                        OutroText = AppResources.Bladder_FirstTimeInstructions_Outro_Body_NotFelt;
                        await SetCurrentViewPhaseAsync(ViewPhase.Outro);
                    }

                    break;
                case ViewPhase.Outro:
                    // We need the main VM to react to the first time instructions getting complete
                    // so a PageData for the FirstTrainingInstructionsPage will be added to the Training flow
                    // and the user can continue going till the end of the bladder problem.
                    _dataCache.BladderFirstTimeInstructionsComplete = true;
                    FirstTimeInstructionsCompleted?.Invoke();

                    // Pops from the navigation stack of the application's main page.
                    await Application.Current.MainPage.Navigation.PopAsync();
                    break;
            }
        }
        
        /// <summary>
        /// Raises the change for CurrentStep, then waits for the page's StepChanged handler to
        /// finish before returning.
        /// </summary>
        private async Task SetCurrentStepAsync(InstructionStep value)
        {
            Set(ref _currentStep, value, nameof(CurrentStep));
            
            Func<Task> method = StepChanged;
            Task task = method != null ? method() : null;
            if (task != null)
                await task;
        }
        
        public string AnatomySvgContents
        {
            get => _anatomySvgContents;
            set => Set(ref _anatomySvgContents, value);
        }
        
        public string AnatomyAnimationReference
        {
            get => _anatomyAnimationReference;
            set => Set(ref _anatomyAnimationReference, value);
        }
        
        public string OutroHeader
        {
            get => _outroHeader;
            set => Set(ref _outroHeader, value);
        }

        public string OutroText
        {
            get => _outroText;
            set => Set(ref _outroText, value);
        }
        
        public double CurrentProgress
        {
            get => _currentProgress;
            private set => Set(ref _currentProgress, value);
        }

        /// <summary>
        /// Null until the first Continue from the intro selects step 0.
        /// </summary>
        public InstructionStep CurrentStep => _currentStep;

        /// <summary>
        /// Settable, but InitAsync refreshes canExecute only when the value is an
        /// AsyncCommand&lt;object&gt;.
        /// </summary>
        public ICommand ContinueCommand { get; set; }

        /// <summary>
        /// The intro has no case here, so Back in that phase does nothing in this view model. As an
        /// async void override, exceptions from the awaited setters do not reach the caller.
        /// </summary>
        public override async void OnBackClicked(object sender, EventArgs e)
        {
            switch (CurrentViewPhase)
            {
                case ViewPhase.Instruction:
                {
                    // From the first step, Back returns to the intro and resets progress to 1; the
                    // index stays 0.
                    if (CurrentStepIndex == 0)
                        await SetCurrentViewPhaseAsync(ViewPhase.Intro);
                    else
                        await SetCurrentStepIndexAsync(CurrentStepIndex - 1);
                    break;
                }
                
                case ViewPhase.Outro:
                    // The index is untouched, so Back from the outro returns to the step that led
                    // there. The outro texts keep their values until the next outro overwrites
                    // them.
                    await SetCurrentViewPhaseAsync(ViewPhase.Instruction);
                    break;
            }
        }
    }
}
