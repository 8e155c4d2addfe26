/*
 * Shows a sequence of step views, one at a time, for a step view model that drives the page
 * through two callbacks set in the constructor. When the view model calls InitComplete, the page
 * sets its title, builds one view per supported step and shows the current one. Each later step
 * change turns the back button on or off and swaps in the view at CurrentStepIndex. The menu
 * button fires a state machine chosen by StepProgressMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenneDex.Controls.ViewModels;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.ViewModels.Bladder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepProgressView
    {
        readonly App _app;
        /// <summary>
        /// Stays null until InitComplete runs, and is indexed by ViewModel.CurrentStepIndex.
        /// </summary>
        private IReadOnlyList<ContentView> _stepViews;

        public StepProgressViewModel ViewModel { get; }

        public StepProgressView(StepProgressViewModel viewModel, App app)
        {
            _app = app;
            InitializeComponent();

            BindingContext = ViewModel = viewModel;
            // These are wired after InitializeComponent, so CurrentTemplatedView already exists
            // when the view model calls back.
            ViewModel.InitComplete = InitComplete;
            ViewModel.CurrentStepChanged = OnCurrentStepChanged;

            _app.EnableMenuButton(this, MenuButtonClicked, "RenneDex.Graphics.X_blue.svg");
        }

        private void MenuButtonClicked(object sender, EventArgs e)
        {
            // Any mode other than Challenge or Resource leaves the button with no effect.
            switch (ViewModel.StepProgressMode)
            {
                case StepProgressMode.Challenge:
                    var machine = AutoFacResolver.Resolve<BladderCourseWorkStateMachine>();
                    machine.SubMachineStates.Fire(BladderCourseWorkStateMachine.BladderCourseWorkEvent.ActivitiesOverview);
                    break;
                case StepProgressMode.Resource:
                    var homeScreenMachine = AutoFacResolver.Resolve<BladderHomeScreenStateMachine>();
                    homeScreenMachine.StartMachine(null, null);
                    break;
            }
        }

        private void OnCurrentStepChanged()
        {
            // Step 0 has no earlier step, so back is turned off; any later step turns it on with
            // the view model.
            if (ViewModel.CurrentStepIndex == 0)
            {
                _app.DisableBackButton(this);
            }
            else
            {
                _app.EnableBackButton(this, ViewModel);
            }

            UpdateTemplateView();
        }

        private void InitComplete()
        {
            _app.SetPageTitle(this, ViewModel.Title, null, SvgDataType.SvgImage, "BoldFont");
            // Step view models of any other type map to null and keep their slot, so indices match.
            _stepViews = ViewModel.StepViewModels.Select<BaseStepViewModel, BaseStepView>(vm =>
                    vm switch
                    {
                        StandardLessonStepViewModel stepViewModel => new StandardLessonStepView(stepViewModel),
                        StandardChallengeStepViewModel challengeStepViewModel => new StandardChallengeStepView(challengeStepViewModel),
                        CustomIrritantChallengeViewModel challengeViewModel => new CustomIrritantChallengeView(challengeViewModel),
                        _ => null
                    })
                .ToArray();

            UpdateTemplateView();
        }

        private void UpdateTemplateView()
        {
            // Needs InitComplete to have filled _stepViews, and needs the index to be within the
            // array.
            var currentView = _stepViews[ViewModel.CurrentStepIndex];
            // Each swap returns the already built view instance, so revisiting a step reuses it
            // rather than making a new one.
            CurrentTemplatedView.ControlTemplate = currentView is null ? null : new ControlTemplate(() => currentView);
        }
    }
}
