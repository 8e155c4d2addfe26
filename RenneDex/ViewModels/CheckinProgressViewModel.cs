/*
 * Drives the check-in progress screen, which shows a user's past stand-up results. The constructor
 * subscribes to the progress state machine's events, and Dispose removes those subscriptions.
 * SetStateMachineStates must run before the progress event fires, because the main-menu flag it
 * stores decides whether the stand-up section is loaded. When the progress state is entered,
 * results are fetched from the cloud API and either plotted on StandupChartView or replaced by a
 * message. The Next command advances the sub state machine, or falls back to the back navigation
 * when no sub machine was given.
 */
using System;
using System.Linq;
using System.Windows.Input;

using Appccelerate.StateMachine;

using Microcharts;

using SkiaSharp.Views.Forms;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

using RenneDex.Controls;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;

namespace RenneDex.ViewModels
{
    public class CheckinProgressViewModel : ViewModel, IDisposable
    {
        private IAsyncStateMachine<IComparable, IComparable> subMachineStates;
        private readonly ProgressStateMachine progressStateMachine;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;
        private bool bMainMenu;
        private bool standupVisible;
        private bool scrollForMoreVisible;
        private Microcharts.Forms.ChartView standupChartView;
        private bool showStandupChart;
        private string standUpMessage;
        private string nextButtonText;
        private bool nextVisible;
        /// <summary>
        /// Builds a new AsyncCommand on each read. Next fires NextState on the sub machine when one
        /// was supplied, and otherwise goes back as the back button does.
        /// </summary>
        public ICommand NextCommand => new AsyncCommand(async () =>
        {
            if (subMachineStates != null)
            {
                await subMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
            }
            else
            {
                OnBackClicked(null, null);
            }
        });

        public override async void OnBackClicked(object sender, EventArgs e)
        {
            // go back
            BranelinStateMachine sm = AutoFacResolver.Resolve<BranelinStateMachine>();
            // A custom state machine, when present, supplies the back event in place of the main
            // machine's own; a null event means nothing is fired.
            var returnVal = sm.CustomStateMachine != null ? sm.CustomStateMachine.EventToPreviousState : sm.EventToPreviousState;
            if (returnVal != null)
            {
                await sm.Branelin.Fire((NTAStateEnums.StateEvent)returnVal);
            }
        }

        public bool StandupVisible { get => standupVisible; set => Set(ref standupVisible, value); }

        public bool ScrollForMoreVisible { get => scrollForMoreVisible; set => Set(ref scrollForMoreVisible, value); }

        public Microcharts.Forms.ChartView StandupChartView { get => standupChartView; set => Set(ref standupChartView, value); }

        public bool ShowStandupChart { get => showStandupChart; set => Set(ref showStandupChart, value); }

        public string StandUpMessage { get => standUpMessage; set => Set(ref standUpMessage, value); }
        public string StandUpTitle => AppResources.CheckinProgress_Standups;
        public string NextButtonText { get => nextButtonText; set => Set(ref nextButtonText, value); }
        public bool NextVisible { get => nextVisible; set => Set(ref nextVisible, value); }

        public BranelinScrollView BranelinScrollView { get; set; }

        public CheckinProgressViewModel(ProgressStateMachine stateMachine, BranelinCloudAPI branelinCloudApi, IDataCache dataCache, IPopupService popupService)
        {
            _cloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _popupService = popupService;

            // A null state machine leaves the view model with no event subscriptions, so the
            // progress handler never runs and Dispose has nothing to remove.
            if (stateMachine != null)
            {
                stateMachine.OnProgressState += StateMachine_OnProgressState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                progressStateMachine = stateMachine;
            }
        }

        public void SetStateMachineStates(IAsyncStateMachine<IComparable, IComparable> subMachineStates, string buttonText, bool bFromMainMenu = false)
        {
            // A null argument keeps any sub machine set earlier rather than clearing it.
            if (subMachineStates != null)
            {
                this.subMachineStates = subMachineStates;
            }
            // An empty or null button text hides the Next button.
            if (!string.IsNullOrEmpty(buttonText))
            {
                NextButtonText = buttonText;
                NextVisible = true;
            }
            else
            {
                NextVisible = false;
            }

            bMainMenu = bFromMainMenu;
        }

        /// <summary>
        /// Shows the activity popup while the results load and hides it in every branch.
        /// BranelinScrollView must already be assigned, because ForceUpdate is called on it at the
        /// end.
        /// </summary>
        private async void StateMachine_OnProgressState(object sender, EventArgs e)
        {
            await _popupService.ShowActivityPopup(false, false);

            // only if this is standup
            bool bIsStandup = false;
            // Entry from the main menu always counts as a stand-up and also shows the scroll hint.
            // Otherwise only an exercise code that starts with PhysicalCheckInStandUp, ignoring
            // case, does.
            if (bMainMenu)
            {
                bIsStandup = true;
                ScrollForMoreVisible = true;
            }
            else
            {
                var exercise = _dataCache.CheckinExercise;
                if (exercise != null)
                {
                    if (exercise.ExerciseCode.StartsWith(PhysicalCheckInStandUp, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bIsStandup = true;
                    }
                }
            }
            if (bIsStandup)
            {
                var data = await _cloudApi.GetMeMicroEvalProgress(
                    _dataCache.Token,
                    PhysicalCheckInStandUp);
                StandupVisible = true;
                ShowStandupChart = false;
                // A chart needs at least three results. With two or fewer, or with no response at
                // all, the message from the service is shown, or the generic no-data text if that
                // message is empty.
                if (data != null && data.EvalResults?.Count > 2)
                {
                    ShowStandupChart = true;
                    // StandupChartView must already be assigned, because PopulateChart writes its
                    // Chart property.
                    PopulateChart(data, StandupChartView, PhysicalCheckInStandUp);
                }
                else
                {
                    if (!string.IsNullOrEmpty(data?.Message))
                    {
                        StandUpMessage = data.Message;
                    }
                    else
                    {
                        StandUpMessage = AppResources.CheckinProgress_NoDataAtAll;
                    }
                }
            }

            await _popupService.HideActivityPopup();
            BranelinScrollView.ForceUpdate(0);
        }

        private void StateMachine_OnDoneState(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Turns each result into a chart point whose height is Result and whose label is a short
        /// date. For stand-ups, the point's value label shows ActualReps. Sorting replaces
        /// data.EvalResults on the caller's object with a list ordered by test time, oldest first.
        /// </summary>
        private void PopulateChart(MicroEvalProgress data, Microcharts.Forms.ChartView chart, string surveyCode)
        {
            var entries = new System.Collections.Generic.List<ChartEntry>();

            data.EvalResults = data.EvalResults.OrderBy(er => er.TestTime).ToList();
            foreach (var item in data.EvalResults)
            {
                String label;

                // Follows the culture's month-day order so the label matches local habit. For a
                // day-first pattern, 5 March gives "5/03"; otherwise it gives "03/5". The slash is
                // the culture's date separator.
                if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern.StartsWith("d", StringComparison.CurrentCulture))
                {
                    label = item.TestTime.ToString("d/MM", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    label = item.TestTime.ToString("MM/d", System.Globalization.CultureInfo.CurrentCulture);
                }

                // The point colour comes from the application resource "branelin_blue", which must
                // exist in Application.Current.Resources.
                var entry = new Microcharts.ChartEntry((float)item.Result)
                {
                    Label = label,
                    Color = ((Color)Xamarin.Forms.Application.Current.Resources["branelin_blue"]).ToSKColor(),
                    TextColor = Color.Black.ToSKColor()
                };

                if (surveyCode == PhysicalCheckInStandUp)
                {
                    entry.ValueLabel = item.ActualReps?.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    StandUpMessage = data.Message;
                }

                entries.Add(entry);
            }
            chart.Chart = new LineChart
            {
                Entries = entries,
                BackgroundColor = Color.White.ToSKColor(),
                PointMode = PointMode.Circle,
                LineMode = LineMode.Spline,
                LabelTextSize = 40,
                PointSize = 20,
                LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal
            };
            if (surveyCode == PhysicalCheckInStandUp)
            {
                StandUpMessage = data.Message;
            }
        }
        #region IDisposable implementation

        /// <summary>
        /// Unsubscribes from the progress state machine so its events no longer call into this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && progressStateMachine != null)
            {
                progressStateMachine.OnProgressState -= StateMachine_OnProgressState;
                progressStateMachine.OnDoneState -= StateMachine_OnDoneState;
            }
        }
        #endregion
    }
}
