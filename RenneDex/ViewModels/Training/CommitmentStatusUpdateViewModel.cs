/*
 * Asks the user whether to change their training commitment after under- or over-achieving, and
 * sends the answer to the cloud API. Init must run before either command: it loads the user
 * settings, reads the commitment of the current program, picks a proposed level and fills three
 * display texts. Yes and No both go through PutUpdate, which posts the new or unchanged value
 * behind an activity popup and then pops the page. Afterwards the handler restarts or advances a
 * state machine.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.StateMachine;
using Xamarin.Forms;
using RenneDex.StateMachine.Bladder;

namespace RenneDex.ViewModels.Training
{
    public class CommitmentStatusUpdateViewModel : ViewModel
    {
        #region Fields

        private string _text1;
        private string _text2;
        private string _text3;

        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;

        /// <summary>
        /// Loaded by Init and read again by PutUpdate; null settings make both treat the commitment
        /// as 0.
        /// </summary>
        private Models.BranelinAPI.UserSettings _settings;
        /// <summary>
        /// Proposed commitment chosen by Init; PutUpdate sends it only when the user answers yes.
        /// </summary>
        private int _nextLevel;

        private bool _executing;

        #endregion

        public string Text1
        {
            get => _text1;

            set => Set(ref _text1, value);
        }

        public string Text2
        {
            get => _text2;

            set => Set(ref _text2, value);
        }

        public string Text3
        {
            get => _text3;

            set => Set(ref _text3, value);
        }

        public ICommand YesCommand { get; set; }

        public ICommand NoCommand { get; set; }

        public CommitmentStatusUpdateViewModel(BranelinCloudAPI cloudApi, IDataCache dataCache, IPopupService popupService)
        {
            _cloudApi = cloudApi;
            _dataCache = dataCache;
            _popupService = popupService;

            // Both commands share the Executing guard, so neither can start while PutUpdate is in
            // flight.
            YesCommand = new Command(ExecuteYesTaskAsync, () => !Executing);
            NoCommand = new Command(ExecuteNoTaskAsync, () => !Executing);
        }

        public async Task Init(DataAccess.Enums.CommitmentStatus status)
        {
            _settings = await _cloudApi.GetUserSettings(_dataCache.Token);

            // Missing settings, or a program other than Balance and Bladder, give 0, which then
            // falls into the Under-to-1 or Over-to-3 branch.
            var currentCommitment = _dataCache.CurrentProgram switch
            {
                DataAccess.Enums.BranelinProgram.Balance => _settings?.BalanceTrainingCommitment ?? 0,
                DataAccess.Enums.BranelinProgram.Bladder => _settings?.BladderTrainingCommitment ?? 0,
                _ => 0
            };

            var currentCommitmentLevel = BranelinUtils.ConvertCommitmentDaysToLevel(currentCommitment);

            // Each guarded case must come before its unguarded twin, since the first match wins:
            // Under at 6 gives 3, Under at 4 gives 1, Over at 2 gives 3 and Over at 3 gives 5.
            switch (status)
            {
                case DataAccess.Enums.CommitmentStatus.Under when currentCommitment >= 5:
                    _nextLevel = 3;
                    break;

                case DataAccess.Enums.CommitmentStatus.Under:
                    _nextLevel = 1;
                    break;

                case DataAccess.Enums.CommitmentStatus.Over when currentCommitment < 3:
                    _nextLevel = 3;
                    break;

                case DataAccess.Enums.CommitmentStatus.Over:
                    _nextLevel = 5;
                    break;
            }

            // The current value and the proposal both pass through ConvertCommitmentDaysToLevel,
            // while the week text below is formatted from the raw _nextLevel.
            var nextCommitmentLevel = BranelinUtils.ConvertCommitmentDaysToLevel(_nextLevel);

            Text1 = string.Format(CultureInfo.CurrentCulture,
                status == DataAccess.Enums.CommitmentStatus.Under
                    ? AppResources.CommitmentUpdate_UnderAcheiving_Text_1
                    : AppResources.CommitmentUpdate_OverAcheiving_Text_1, currentCommitmentLevel);

            Text2 = status == DataAccess.Enums.CommitmentStatus.Under
                ? AppResources.CommitmentUpdate_UnderAcheiving_Text_2
                : AppResources.CommitmentUpdate_OverAcheiving_Text_2;

            var week = string.Format(CultureInfo.CurrentCulture, AppResources.CommitmentUpdate_Week, _nextLevel);

            Text3 = string.Format(CultureInfo.CurrentCulture,
                status == DataAccess.Enums.CommitmentStatus.Under
                    ? AppResources.CommitmentUpdate_UnderAcheiving_Text_3
                    : AppResources.CommitmentUpdate_OverAcheiving_Text_3, nextCommitmentLevel, week);
        }

        #region Private

        /// <summary>
        /// Setting this re-queries CanExecute on both commands so bound buttons disable and
        /// re-enable; setting the field alone would leave them stale.
        /// </summary>
        private bool Executing
        {
            get => _executing;
            set
            {
                Set(ref _executing, value);
                (YesCommand as Command)?.ChangeCanExecute();
                (NoCommand as Command)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Any exception from PutUpdate is swallowed here, because an exception leaving an async
        /// void method cannot be caught by its caller; on failure no state machine is started.
        /// </summary>
        private async void ExecuteYesTaskAsync()
        {
            try
            {
                await PutUpdate(true);
            }
            catch (Exception)
            {
                return;
            }

            switch (_dataCache.CurrentProgram)
            {
                case DataAccess.Enums.BranelinProgram.Balance:
                    AutoFacResolver.Resolve<HomeScreenStateMachine>().StartMachine();
                    break;

                case DataAccess.Enums.BranelinProgram.Bladder:
                    AutoFacResolver.Resolve<BladderStateMachine>().StartMachine();
                    break;
            }
        }

        /// <summary>
        /// Same as the yes path, except that Balance advances its current sub-machine with
        /// NextState instead of restarting the home screen machine.
        /// </summary>
        private async void ExecuteNoTaskAsync()
        {
            try
            {
                await PutUpdate(false);
            }
            catch (Exception)
            {
                return;
            }

            switch (_dataCache.CurrentProgram)
            {
                case DataAccess.Enums.BranelinProgram.Balance:
                    await AutoFacResolver.Resolve<HomeScreenStateMachine>().SubMachineStates.Fire(
                        BranelinShared.NTAStateEnums.StateEvent.NextState);
                    break;

                case DataAccess.Enums.BranelinProgram.Bladder:
                    AutoFacResolver.Resolve<BladderStateMachine>().StartMachine();
                    break;
            }
        }

        private async Task PutUpdate(bool update)
        {
            // Reset in the outer finally, so the commands re-enable whether the request succeeds
            // or throws.
            Executing = true;

            try
            {
                await _popupService.ShowActivityPopup();

                try
                {
                    var level = 0;
                    string key = null;

                    switch (_dataCache.CurrentProgram)
                    {
                        case DataAccess.Enums.BranelinProgram.Balance:
                            level = _settings?.BalanceTrainingCommitment ?? 0;
                            key = "Balance";
                            break;

                        case DataAccess.Enums.BranelinProgram.Bladder:
                            level = _settings?.BladderTrainingCommitment ?? 0;
                            key = "Bladder";
                            break;
                    }

                    // Declining re-sends the stored commitment unchanged, so a request is sent
                    // either way.
                    var newCommitment = update ? _nextLevel : level;

                    // For a program that is neither Balance nor Bladder, key stays null and a
                    // declined update sends 0.
                    await _cloudApi.PutCommitmentUpdateAsync(_dataCache.Token, key, newCommitment);
                }
                finally
                {
                    // The popup is hidden even when the request throws; the exception then skips
                    // PopAsync and propagates to the command handler.
                    await _popupService.HideActivityPopup();
                }

                // Runs only after a successful request, leaving this page before the handler moves
                // the state machine on.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            finally
            {
                Executing = false;
            }
        }

        #endregion
    }
}
