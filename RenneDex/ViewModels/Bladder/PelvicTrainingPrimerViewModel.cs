/*
 * Shows the introduction screen for the current pelvic training exercise, filling name,
 * description, positions and progress text from the data cache in Init. Continue advances the
 * bladder training state machine, and back restarts the bladder home screen state machine.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.DataAccess.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using Xamarin.CommunityToolkit.ObjectModel;
using RenneDex.BranelinShared;

namespace RenneDex.ViewModels.Bladder
{
	public class PelvicTrainingPrimerViewModel : ViewModel
	{
		private readonly IDataCache _dataCache;
		private bool _isExecuting;
		private string _description;
		private string _positions;
		private string _name;
		private bool _progressVisible;
		private string _exerciseProgress;
		private int _totalExerciseCount;
		private int _currentExerciseIndex;

		public PelvicTrainingPrimerViewModel(IDataCache dataCache)
		{
			_dataCache = dataCache;
			// The command can execute only while no transition is running; the IsExecuting setter
			// refreshes that check.
			ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, () => !IsExecuting);
		}

		public ICommand ContinueCommand { get; }

		public string Description { get => _description; set => Set(ref _description, value); }
		public string Positions { get => _positions; set => Set(ref _positions, value); }
		public string Name { get => _name; set => Set(ref _name, value); }
		public bool ProgressVisible { get => _progressVisible; set => Set(ref _progressVisible, value); }
		public string ExerciseProgress { get => _exerciseProgress; set => Set(ref _exerciseProgress, value); }
		public int TotalExerciseCount { get => _totalExerciseCount; set => Set(ref _totalExerciseCount, value); }
		public int CurrentExerciseIndex { get => _currentExerciseIndex; set => Set(ref _currentExerciseIndex, value); }

		public bool IsExecuting
		{
			get => _isExecuting;
			set
			{
				Set(ref _isExecuting, value);
				(ContinueCommand as AsyncCommand)?.ChangeCanExecute();
			}
		}

		public void Init()
		{
			CurrentExerciseIndex = _dataCache.CurrentExerciseIndex;
			TotalExerciseCount = _dataCache.Me.RtTrainingLevel.Exercises.Count;
			// The progress line is shown only when the training level has more than one exercise.
			ProgressVisible = TotalExerciseCount > 1;
			// The cached index is 0-based, so index 0 of 3 exercises is formatted with 1 and 3.
			ExerciseProgress = string.Format(AppResources.Training_ExerciseCount, CurrentExerciseIndex + 1,
				TotalExerciseCount);

			var exercise = _dataCache.CurrentExercise;
			Description = exercise.Description;
			Positions = string.Format(AppResources.Bladder_Training_Primer_Positions, exercise.BalanceRationale);
			Name = string.Format(AppResources.Bladder_Training_Primer_Exercise, exercise.DisplayName);
		}

		private async Task ExecuteContinueCommandAsync()
		{
			// A repeat call while a transition is still running returns at once.
			if (IsExecuting)
				return;
			IsExecuting = true;
			try
			{
				await AutoFacResolver.Resolve<BladderTrainingStateMachine>().SubMachineStates
					.Fire(NTAStateEnums.StateEvent.NextState);
			}
			finally
			{
				// Reset in finally so a failing transition leaves the button usable again.
				IsExecuting = false;
			}
		}

		public override void OnBackClicked(object sender, EventArgs e)
		{
			AutoFacResolver.Resolve<BladderHomeScreenStateMachine>().StartMachine();
		}
	}
}
