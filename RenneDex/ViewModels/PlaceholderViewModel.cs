using System;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.Utilities;
using RenneDex.ViewModels.Training;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.BranelinSession;
using RenneDex.BranelinShared;
using RenneDex.DeviceInterface;

namespace RenneDex.ViewModels
{
    public class PlaceholderViewModel : TrainingCognitiveViewModel, IDisposable
    {
        readonly PlaceholderStateMachine placeholderStateMachine;

        string placeholderText;

        /// <summary>
        /// Each read of the property builds a new AsyncCommand.
        /// </summary>
        public ICommand NextCommand => new AsyncCommand(async () =>
        {
            await placeholderStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        });

        public string PlaceholderText
        {
            get { return placeholderText; }
            set { Set(ref placeholderText, value); }
        }

        public string NextButtonText => "NEXT";

        public PlaceholderViewModel(PlaceholderStateMachine stateMachine, BranelinCloudAPI branelinCloudApi, IDataCache dataCache, IPopupService popupService, ISoundService soundService, IEventService eventService)
            : base(branelinCloudApi, dataCache, popupService, soundService, eventService)
        {
            if (stateMachine != null)
            {
                stateMachine.OnPostResultsState += StateMachine_OnPostResultsState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;

                placeholderStateMachine = stateMachine;
            }
            
            // The text always starts with the error message, and exactly one branch appends to it.
            // For example, two dual tasks add two lines.
            PlaceholderText = AppResources.Placeholder_ErrorMsg;
            if (dataCache.CurrentExercise?.DualTasks == null)
            {
                PlaceholderText += AppResources.Placeholder_NullTasks;
            }
            else if (dataCache.CurrentExercise.DualTasks.Count <= 0)
            {
                PlaceholderText += AppResources.Placeholder_NoTasks;
            }
            else
            {
                foreach (DualTask dualTask in dataCache.CurrentExercise.DualTasks)
                {
                    // Each task adds one "Type / Code" line ending in a "<br>" break.
                    PlaceholderText += dualTask.Type + " / " + dualTask.DualTaskCode + "<br>";
                }
            }
        }

        async void StateMachine_OnPostResultsState(object sender, EventArgs e)
        {
            // The counters are zeroed before posting, so the empty record goes out with a zero
            // score.
            _dataCache.CurrentGameQuestionsAsked = 0;
            _dataCache.CurrentGameScore = 0;
            BranelinSessionExercise branelinSessionExercise = new BranelinSessionExercise();
            await PostExerciseData(branelinSessionExercise);

            // This fires only after the post is awaited, so the machine does not move before the
            // data is sent.
            await placeholderStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }


        async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            // The category machine comes from the Autofac container rather than a field.
            await AutoFacResolver.Resolve<CategoryStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing == false || placeholderStateMachine == null)
                return;

            // This removes the constructor's subscriptions so the machine stops calling into this
            // disposed view model.
            placeholderStateMachine.OnPostResultsState -= StateMachine_OnPostResultsState;
            placeholderStateMachine.OnDoneState -= StateMachine_OnDoneState;
        }
    }
}
