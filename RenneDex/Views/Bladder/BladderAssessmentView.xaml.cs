/*
 * Code-behind for the bladder assessment page. The constructor builds the layout, renders each
 * AnswersLayout item with CreateAnswerView, binds the view model and gives it four callbacks. They
 * set the initial or follow-up title when the assessment phase starts, scroll to the top on each
 * new question, and show or hide the back button and the close button. Closing an initial
 * assessment clears the cached program and launch screens, then sends the main state machine to
 * the launchpad. Closing a follow-up advances the bladder sub-machine.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneDex.ViewModels.Bladder;
using RenneDex.Controls;
using RenneDex.DataAccess.Services;
using RenneDex.DataAccess.Enums;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using RenneDex.Strings;
using RenneDex.Controls.ViewModels;
using RenneDex.StateMachine.Bladder;

namespace RenneDex.Views.Bladder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("ReSharper", "SA1401", Justification = "ViewModel is public.")]
    public partial class BladderAssessmentView : ContentPage
    {
        public readonly BladderAssessmentViewModel ViewModel;
        private readonly App _app;
        private readonly IDataCache _dataCache;

        public BladderAssessmentView(BladderAssessmentViewModel viewModel, App app, IDataCache dataCache)
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(AnswersLayout, new DataTemplate(CreateAnswerView));
            BindingContext = ViewModel = viewModel;
            _app = app;
            _dataCache = dataCache;
            ViewModel.CurrentQuestionChanged = OnCurrentQuestionChanged;
            ViewModel.CurrentViewPhaseChanged = OnCurrentViewPhaseChanged;
            ViewModel.UpdateBackVisibility = OnUpdateBackVisibility;
            ViewModel.UpdateCloseVisibility = OnUpdateCloseButtonVisibility;
        }

        private void OnCurrentViewPhaseChanged(BladderAssessmentViewModel.ViewPhase newViewPhase)
        {
            if (newViewPhase == BladderAssessmentViewModel.ViewPhase.Assessment)
            {
                _app.SetPageTitle(this, ViewModel.IsInitialAssessment ? AppResources.Bladder_InitialAssessment : AppResources.Bladder_FollowUpAssessment, null, SvgDataType.SvgImage, "BoldFont");
            }
        }

        private async void OnCurrentQuestionChanged()
        {
            // Scrolls to the top without animation, so each new question starts at its beginning.
            await AssessmentScrollView.ScrollView.ScrollToAsync(0, 0, false);
        }
        
        protected override async void OnAppearing()
        {
            // Setup is awaited before base.OnAppearing runs, but because the method is async void
            // the caller does not wait, so the page can show before setup finishes.
            if (ViewModel.NeedsInitialSetup)
            {
                await ViewModel.InitialSetupAsync();
            }
            base.OnAppearing();
        }

        private void OnUpdateBackVisibility(bool isVisible, EventHandler backEventHandler)
        {
            if (isVisible)
            {
                // A handler supplied by the view model takes precedence; without one, the app is
                // given the view model itself.
                if (backEventHandler != null)
                    _app.EnableBackButton(this, backEventHandler);
                else
                    _app.EnableBackButton(this, ViewModel);
            }
            else
            {
                _app.DisableBackButton(this);
            }
        }

        private void OnUpdateCloseButtonVisibility(bool isVisible)
        {
            if (isVisible)
                _app.EnableMenuButton(this, async (_, _) => 
                {
                    if (ViewModel.IsInitialAssessment)
                    {
                        _dataCache.CurrentProgram = BranelinProgram.None;
                        _dataCache.BladderLaunchScreens = null;
                        await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.Launchpad);
                    }
                    else
                    {
                        await AutoFacResolver.Resolve<BladderStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
                    }
                }, "RenneDex.Graphics.X_blue.svg");
            else
                _app.DisableMenuButton(this);
        }

        /// <summary>
        /// A new Command is created on every read. It only ever checks the tapped button and never
        /// unchecks it, and the button's two-way binding carries the change to IsSelected.
        /// </summary>
        public System.Windows.Input.ICommand TapCommand => new Command<RenneDex.Controls.RadioButton>(radioButton =>
        {
            radioButton.IsChecked = true;
        });
    }
}
