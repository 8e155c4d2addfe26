/*
 * Displays a lesson as a series of step views and switches which one is shown as the view model's
 * current step changes. The constructor gives the view model two callbacks. The init-complete
 * callback sets the title and builds one view for each recognised step view model. The
 * step-changed callback finds the view for the current step by reference, shows it through the
 * templated view's control template, and enables the back button only after the first step. The
 * step-changed callback reads _stepViews, which is assigned only in the init callback, so init
 * must complete first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using RenneDex.Controls;
using RenneDex.Controls.ViewModels;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.ViewModels;
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LessonView : ContentPage
    {
        private readonly IPopupService _popupService;
        private readonly App _app;

        /// <summary>
        /// Filled once in OnViewModelInitCompleteAsync, and only with views whose view model type
        /// matched a case in CreateCorrespondingView.
        /// </summary>
        private IReadOnlyList<BaseStepView> _stepViews;

        public LessonViewModel ViewModel { get; }

        public LessonView(LessonViewModel viewModel, App app, IPopupService popupService)
        {
            InitializeComponent();

            BindingContext = ViewModel = viewModel;
            _app = app;
            _popupService = popupService;

            ViewModel.CurrentStepChanged = OnViewModelCurrentStepChanged;
            ViewModel.InitCompleteAsync = OnViewModelInitCompleteAsync;

            // Tapping the menu button fires PreviousState on the coursework state machine's
            // sub-machine states, which are resolved from the container at tap time.
            _app.EnableMenuButton(this, async (_, _) =>
            {
                await AutoFacResolver.Resolve<BladderCourseWorkStateMachine>().SubMachineStates
                    .Fire(NTAStateEnums.StateEvent.PreviousState);
            }, "RenneDex.Graphics.X_blue.svg");
        }

        #region Methods

        private async Task OnViewModelInitCompleteAsync()
        {
            _app.SetPageTitle(this, ViewModel.LessonTitle, null, SvgDataType.SvgImage, "BoldFont");

            var stepViews = new List<BaseStepView>();
            foreach (var stepViewModel in ViewModel.StepViewModels)
            {
                var stepView = CreateCorrespondingView(stepViewModel);

                // A step view model of an unrecognised type gets no view, so making it current
                // leaves the previously shown step on screen.
                if (stepView != null)
                    stepViews.Add(stepView);
            }
            _stepViews = stepViews.AsReadOnly();
        }

        private BaseStepView CreateCorrespondingView(BaseStepViewModel stepViewModel)
        {
            switch (stepViewModel)
            {
                case StandardLessonStepViewModel standard:
                    return new StandardLessonStepView(standard);
                case CustomIrritantTestLessonStepViewModel irritantTest:
                    return new CustomIrritantTestLessonStepView(irritantTest);
                case CustomNighttimeNormalLessonStepViewModel nighttimeNormal:
                    return new CustomNighttimeNormalLessonStepView(nighttimeNormal);
                case CustomHydrationUrineCheckViewModel hydrationUrine:
                    return new CustomHydrationUrineCheckView(hydrationUrine);
                case CustomNighttimeImproveSleepStepViewModel nighttimeImproveSleep:
                    return new CustomNighttimeImproveSleepStepView(nighttimeImproveSleep);
                default:
                    return null;
            }
        }

        private void OnViewModelCurrentStepChanged()
        {
            var currentStepView = _stepViews.FirstOrDefault(sv => sv.BaseViewModel == ViewModel.CurrentStepViewModel);
            if (currentStepView != null)
            {
                // Each change builds a new template, but it returns the view already built in
                // init, so a step that is revisited reuses the same view instance.
                LessonsTemplatedView.ControlTemplate = new ControlTemplate(() =>
                {
                    return currentStepView;
                });
            }

            // On the first step (index 0) there is no earlier step, so the back button is disabled
            // there and enabled with the view model everywhere else.
            if (ViewModel.CurrentLessonStepIndex != 0)
                _app.EnableBackButton(this, ViewModel);
            else
                _app.DisableBackButton(this);
        }

        #endregion Methods
    }
}
