/*
 * Backs the screen shown after the day-one onboarding exercise. The constructor picks header and
 * body text from the termination code in DataService. Continue reports that the training intro is
 * complete to the cloud API, then fires NextState on the intro sub-machine. Try Again fires
 * PreviousState instead. Both commands read one executing flag as their CanExecute, so a running
 * action blocks further taps.
 */
using Xamarin.Forms;
using System;
using System.Windows.Input;
using RenneDex.StateMachine.Training.Onboarding;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.DeviceInterface;
using RenneDex.Strings;
using RenneDex.Models.BranelinAPI;
using System.Threading.Tasks;
using System.Net.Http;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Enums;

namespace RenneDex.ViewModels.Training.Onboarding
{
    public class Day1ExerciseTryAgainViewModel : ViewModel, IDisposable
    {
        private string _headerText;
        private string _bodyText;
        /// <summary>
        /// True while Continue or Try Again is running; both commands' CanExecute return false
        /// while it is set.
        /// </summary>
        private bool executing;
        private ICommand _continueCommand;
        private ICommand _tryAgainCommand;

        public string HeaderText
        {
            get => _headerText;
            private set => Set(ref _headerText, value);
        }

        public string BodyText
        {
            get => _bodyText;
            private set => Set(ref _bodyText, value);
        }

        public string ContinueText => AppResources.Day1IntroPostExercise_TryAgain_Continue;

        public string TryAgainText => AppResources.Day1IntroPostExercise_TryAgain_TryAgain;

        /// <summary>
        /// Built on first read and cached, so the ChangeCanExecute calls below reach the same
        /// instance the view is bound to.
        /// </summary>
        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = new Command(async () => await ContinueAsync(), () => !executing));

        public ICommand TryAgainCommand => _tryAgainCommand ?? (_tryAgainCommand = new Command(TryAgain, () => !executing));

        public Day1ExerciseTryAgainViewModel(BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
            // Complete selects the finished texts, while Error, ExerciseFailed and GameResult
            // share the incomplete texts; any other code leaves both texts null.
            switch (DataService.TerminationCode)
            {
                case TerminationCode.Complete:
                    HeaderText = AppResources.Day1IntroPostExercise_TryAgain_Complete_Header;
                    BodyText = AppResources.Day1IntroPostExercise_TryAgain_Complete_Body;
                    break;

                case TerminationCode.Error:
                case TerminationCode.ExerciseFailed:
                case TerminationCode.GameResult:
                    HeaderText = AppResources.Day1IntroPostExercise_TryAgain_Incomplete_Header;
                    BodyText = AppResources.Day1IntroPostExercise_TryAgain_Incomplete_Body;
                    break;
            }
        }

        private async Task ContinueAsync()
        {
            // Raising CanExecuteChanged right after setting the flag disables the bound button
            // before the network call starts.
            executing = true;
            (ContinueCommand as Command)?.ChangeCanExecute();

            // Completion is reported to the cloud before the state machine advances;
            // ConfigureAwait(true) resumes on the captured context, so the later command update
            // runs there.
            await _cloudApi.TrainingIntroCompleteAsync(DataService.Token).ConfigureAwait(true);
            await AutoFacResolver.Resolve<TrainingIntroStateMachine>()
                .SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
            DependencyService.Get<ICleverTapService>().TrackEvent("Day1 Post Exercise: Continue pressed");

            executing = false;
            (ContinueCommand as Command)?.ChangeCanExecute();
        }

        /// <summary>
        /// async void because the Command takes a parameterless action; the finally block clears
        /// the flag and re-enables the command even if firing PreviousState throws.
        /// </summary>
        private async void TryAgain()
        {
            executing = true;
            (TryAgainCommand as Command)?.ChangeCanExecute();

            try
            {
                await AutoFacResolver.Resolve<TrainingIntroStateMachine>()
                    .SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
                DependencyService.Get<ICleverTapService>().TrackEvent("Day1 Post Exercise: Try Again pressed");
            }
            finally
            {
                executing = false;
                (TryAgainCommand as Command)?.ChangeCanExecute();
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
        }
        #endregion
    }
}
