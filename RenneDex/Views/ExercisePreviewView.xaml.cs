/*
 * Shows an exercise animation page driven by an ExercisePreviewViewModel, which is given the
 * page's SVG control and becomes the binding context. The view model comes from the constructor
 * or, if none was given, from AutoFacResolver when the page appears. Load and replay calls are
 * forwarded to it. Taps on the SVG control are counted, and the fifth fires the Settings event on
 * the resolved state machine.
 */
using System;
using System.Threading.Tasks;

using RenneDex.AppTracking;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using RenneDex.ViewModels;

using Xamarin.Forms.Xaml;
using TouchTracking;

namespace RenneDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExercisePreviewView
    {
        int mainMenuBackDoor;
        ExercisePreviewViewModel viewModel;

        public ExercisePreviewView(ExercisePreviewViewModel vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                viewModel = vm;
                viewModel.SVGControl = this.SVGControl;
                BindingContext = viewModel;
            }

            mainMenuBackDoor = 0;
        }

        public void LoadAnimation(string exerciseCode)
        {
            if (viewModel != null)
            {
                viewModel.LoadAnimation(exerciseCode);
            }
        }

        public void ReplayAnimation()
        {
            if (viewModel != null)
            {
                viewModel.ReplayAnimation();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel == null)
            {
                viewModel = AutoFacResolver.Resolve<ExercisePreviewViewModel>();
                viewModel.SVGControl = this.SVGControl;
                BindingContext = viewModel;
            }

            // Each tap is passed on as a Released touch, so every tap counts toward the five
            // checked in SVGControl_OnTappedEvent.
            if (SVGControl != null) SVGControl.AssignOnTappedHandler((s, e) => SVGControl_OnTappedEvent(s, new TouchActionEventArgs(0, TouchActionType.Released, false)));

            // Resetting here means taps from an earlier visit never carry over.
            mainMenuBackDoor = 0;
        }

        protected override void OnDisappearing()
        {
            viewModel.Dispose();
            if (SVGControl != null) SVGControl.RemoveOnTappedHandler();
            base.OnDisappearing();
        }

        async void SVGControl_OnTappedEvent(object sender, TouchActionEventArgs args)
        {
            if (args.Type == TouchActionType.Released)
            {
                mainMenuBackDoor++;
                if (mainMenuBackDoor >= 5)
                {
                    // Cleared before the await, so taps made during the transition start a new
                    // count from zero.
                    mainMenuBackDoor = 0;
                    await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.Settings).ConfigureAwait(true);
                }
            }
        }
    }
}
