/*
 * Fills a simple home screen with the user's name, a welcome message and a row of day-number
 * circles. When the state machine raises OnHomeSimpleState, the handler branches on
 * DataService.ExercisesNotDone. Pending exercises show the next day number on a green circle;
 * otherwise a star image and a come-back text are shown. The Next command fires NextState on the
 * home state machine, and OnMainMenu fires Settings on the app-wide state machine. A
 * NullReferenceException during the update is reported and shown as a generic error popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Forms9Patch;
using RenneDex.AppTracking;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.BranelinShared;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
    public class HomeSimpleViewModel : ViewModel, IDisposable
    {
        private readonly HomeSimpleStateMachine homeSimpleStateMachine;
        private readonly IEventService _eventService;

        #region Commands
        /// <summary>
        /// The expression body builds a new Command on every read of the property.
        /// </summary>
        public ICommand NextCommand
            => new Command(async () =>
            {
                await homeSimpleStateMachine.SubMachineStates.Fire(
                    NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            });
        #endregion

        /// <summary>
        /// Resolves the app-wide state machine on each call, instead of using the home state
        /// machine held by this view model.
        /// </summary>
        public override async void OnMainMenu(object sender, EventArgs e)
        {
            var stateMachine = AutoFacResolver.Resolve<BranelinStateMachine>();
            await stateMachine.Branelin.Fire(
                NTAStateEnums.StateEvent.Settings).ConfigureAwait(true);
        }

        private string nameText; public string NameText { get => nameText; set => Set(ref nameText, value); }
        private bool showCircle1; public bool ShowCircle1 { get => showCircle1; set => Set(ref showCircle1, value); }
        private string circle3; public string Circle3 { get => circle3; set => Set(ref circle3, value); }
        /// <summary>
        /// The handler dereferences this button, so it must be assigned before OnHomeSimpleState
        /// fires. Otherwise the NullReferenceException is caught below.
        /// </summary>
        public Forms9Patch.Button MainCircle { get; internal set; }
        private string circle2; public string Circle2 { get => circle2; set => Set(ref circle2, value); }
        private string circle1; public string Circle1 { get => circle1; set => Set(ref circle1, value); }
        private string welcomeText; public string WelcomeText { get => welcomeText; set => Set(ref welcomeText, value); }
        private bool nextVisible; public bool NextVisible { get => nextVisible; set => Set(ref nextVisible, value); }
        public string NextText { get { return AppResources.HomeSimple_LetsStart; } }
        public HomeSimpleViewModel(HomeSimpleStateMachine stateMachine,
                                   IEventService eventService,
                                   BranelinCloudAPI branelinCloudApi)
            : base(branelinCloudApi)
        {
            _eventService = eventService;

            if (stateMachine != null)
            {
                stateMachine.OnHomeSimpleState += StateMachine_OnHomeSimpleState;
                homeSimpleStateMachine = stateMachine;
            }

            // NextVisible is decided once, at construction. The state handler does not refresh it.
            if (DataService.ExercisesNotDone)
            {
                NextVisible = true;
            }
            else
            {
                NextVisible = false;
            }

            // Both indices are reset to zero each time this view model is constructed.
            DataService.CurrentSortIndex = 0;
            DataService.CurrentExerciseIndex = 0;
        }

        async void StateMachine_OnHomeSimpleState(object sender, EventArgs e)
        {
            try
            {
                this.NameText = string.Format(CultureInfo.CurrentCulture,
                                              AppResources.HomeSimple_Name,
                                              DataService.Me.FirstName);
                int trainingDaysCount;
                string welcomeText;
                if (DataService.ExercisesNotDone)
                {
                    // With exercises pending, the displayed day is the completed count plus one,
                    // and a null count counts as 0. For example, a count of 4 shows day 5.
                    trainingDaysCount = (DataService.Me.TrainingDaysCount ?? 0) + 1;
                    welcomeText = string.Format(CultureInfo.CurrentCulture,
                                                AppResources.HomeSimple_Welcome, trainingDaysCount);

                    this.MainCircle.ElementShape = ElementShape.Circle;
                    this.MainCircle.BackgroundImage = null;
                    this.MainCircle.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["branelin_green"];
                }
                else
                {
                    // With nothing pending, the displayed day is the completed count itself.
                    trainingDaysCount = (DataService.Me.TrainingDaysCount ?? 0);
                    welcomeText = string.Format(CultureInfo.CurrentCulture,
                                                AppResources.HomeSimple_ComeBack);

                    this.MainCircle.ElementShape = ElementShape.Square;
                    this.MainCircle.BackgroundImage = (Forms9Patch.Image)"RenneDex.Graphics.Fat Star.svg";
                    this.MainCircle.BackgroundColor = Color.White;
                }

                // The [RET] marker in the resource text is replaced with a CRLF line break.
                this.WelcomeText = welcomeText.Replace("[RET]", "\r\n");
                // Circle2 shows the current day and Circle3 the day after it. Circle1 shows the
                // day before, and is hidden when the day is 1 or less. For example, day 5 shows 4,
                // 5 and 6, while day 1 shows only 1 and 2.
                this.Circle2 = trainingDaysCount.ToString(CultureInfo.CurrentCulture);
                this.Circle3 = (trainingDaysCount + 1).ToString(CultureInfo.CurrentCulture);

                if (trainingDaysCount <= 1)
                {
                    this.ShowCircle1 = false;
                    this.Circle3 = (trainingDaysCount + 1).ToString(CultureInfo.CurrentCulture);
                }
                else
                {
                    this.ShowCircle1 = true;
                    this.Circle1 = (trainingDaysCount - 1).ToString(CultureInfo.CurrentCulture);
                }
            }
            catch (NullReferenceException exception)
            {
                // Only NullReferenceException is caught here. The user ID is attached when
                // DataService.Me is not null, and then an error popup is shown.
                _eventService.TrackError(exception,
                                         new Dictionary<string, string>
                                         {
                                             {"USERID",DataService.Me?.Id}
                                         });
                await PopupServices.DisplayMessage(
                    AppResources.LoginView_ErrorLoginTitle,
                    AppResources.GenericServerError,
                    null,
                    AppResources.Error_NoInternetCancel).ConfigureAwait(true);
            }
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribes only when disposing is true and a state machine was stored, which is
            // the same case in which the constructor subscribed.
            if (disposing && homeSimpleStateMachine != null)
            {
                homeSimpleStateMachine.OnHomeSimpleState -= StateMachine_OnHomeSimpleState;
            }
        }
        #endregion
    }
}
