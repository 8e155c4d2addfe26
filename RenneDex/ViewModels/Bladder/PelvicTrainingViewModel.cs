/*
 * Runs the timed up-and-down sequence of a pelvic training exercise, alternating between a view
 * animation and a pause. The view supplies the PlayAnimation, PauseAnimation and ResumeAnimation
 * callbacks and calls OnAnimationComplete at the end of each animation. After an upward move this
 * model starts the top hold, lasting the exercise's assigned time; after a downward move it starts
 * a 2-second bottom rest. OnDelayComplete then reverses direction and plays the next animation.
 * Initialize must run before the other members are used, and Dispose releases both delays.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.DataAccess.Models;
using RenneDex.BranelinShared;
using RenneDex.Services;
using RenneDex.StateMachine;
using RenneDex.StateMachine.Bladder;
using RenneDex.Strings;
using RenneDex.Utilities;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RenneDex.ViewModels.Bladder
{
	public class PelvicTrainingViewModel : ViewModel, IDisposable
	{
		private readonly BladderTrainingStateMachine _stateMachine;
		private readonly IPopupService _popupService;
		private TimeSpan _topDelay;
		private PausableDelay _bottomPausableDelay;
		private PausableDelay _topPausableDelay;
		private bool _isPaused;
		private int _playbackSpeed;
		private int _remainingCount;
		private string _directionText;
		private string _buttonText;
		/// <summary>
		/// Tells the toggle command whether pause and resume go to the animation callbacks or to
		/// the running delay.
		/// </summary>
		private SequenceState _sequenceState;

		public PelvicTrainingViewModel(BladderTrainingStateMachine stateMachine, IPopupService popupService)
		{
			_stateMachine = stateMachine;
			_popupService = popupService;
			TogglePlaybackCommand = new AsyncCommand(ExecuteTogglePlaybackCommandAsync);
		}

		public ICommand TogglePlaybackCommand { get; }

		public Action PauseAnimation { get; set; }
		public Action ResumeAnimation { get; set; }
		public Action PlayAnimation { get; set; }

		public int PlaybackSpeed { get => _playbackSpeed; set => Set(ref _playbackSpeed, value); }
		public int RemainingCount { get => _remainingCount; set => Set(ref _remainingCount, value); }
		public string DirectionText { get => _directionText; set => Set(ref _directionText, value); }
		public string ButtonText { get => _buttonText; set => Set(ref _buttonText, value); }

		public void Initialize(Exercise exercise)
		{
			ButtonText = AppResources.Begin;
			_sequenceState = SequenceState.Animating;
			// Starts paused in the animating state, so the first toggle calls ResumeAnimation and
			// shows the pause label.
			_isPaused = true;
			PlaybackSpeed = 1;
			DirectionText = AppResources.Bladder_Training_Up;
			_topDelay = TimeSpan.FromSeconds(exercise.AssignedTime);
			_topPausableDelay = new PausableDelay(_topDelay, OnDelayComplete);
			_bottomPausableDelay = new PausableDelay(TimeSpan.FromSeconds(2), OnDelayComplete);
			RemainingCount = (int) exercise.PassLevelReps;
		}

		public async Task OnAnimationComplete()
		{
			// Ends after a downward animation once at most one rep remains. With PassLevelReps 2
			// the run is up, hold, down, rest (count 1), up, hold, down; this branch then sets 0
			// and fires NextState.
			if (PlaybackSpeed < 0 && RemainingCount <= 1)
			{
				// nb need to set to 0 as will show 'Remaining: 1' otherwise.
				RemainingCount = 0;
				
				await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
			}
			else
			{
				if (PlaybackSpeed > 0)
				{
					_sequenceState = SequenceState.Delaying;

					await _topPausableDelay.DelayAsync();
				}
				else
				{
					if (PlaybackSpeed < 0)
					{
						_sequenceState = SequenceState.Delaying;

						await _bottomPausableDelay.DelayAsync();
					}
				}
			}
		}

		public override async void OnMainMenu(object sender, EventArgs e)
		{
			// Pauses a running sequence before asking to exit; if the user cancels it stays
			// paused.
			if (!_isPaused) TogglePlaybackCommand.Execute(null);

			var result = await _popupService.DisplaySmallMessage(
				AppResources.Bladder_Training_Exit_Body,
				AppResources.Bladder_Training_Exit_Confirm,
				AppResources.Bladder_Training_Exit_Cancel,
				AppResources.Bladder_Training_Exit_Title);

			if (result)
			{
				await AutoFacResolver.Resolve<BladderHomeScreenStateMachine>().StartMachineAsync();
			}
		}

		public void Dispose()
		{
			// Null-conditional because the delays exist only after Initialize.
			_bottomPausableDelay?.Dispose();
			_topPausableDelay?.Dispose();
		}

		private async Task ExecuteTogglePlaybackCommandAsync()
		{
			_isPaused = !_isPaused;
			
			ButtonText = !_isPaused
				? AppResources.Bladder_Training_Pause
				: AppResources.Bladder_Training_Resume;

			// During a delay, the delay for the current direction is toggled: positive speed means
			// the top hold, otherwise the bottom rest.
			if (_sequenceState == SequenceState.Delaying)
			{
				if (PlaybackSpeed > 0)
				{
					await _topPausableDelay.ToggleDelayAsync();
				}
				else
				{
					await _bottomPausableDelay.ToggleDelayAsync();
				}
			}
			else
			{
				if (!_isPaused)
				{
					ResumeAnimation?.Invoke();
				}
				else
				{
					PauseAnimation?.Invoke();
				}
			}
		}

		private void OnDelayComplete()
		{
			if (PlaybackSpeed > 0)
			{
				PlaybackSpeed = -1;
				DirectionText = AppResources.Bladder_Training_Down;
			}
			else
			{
				PlaybackSpeed = 1;
				DirectionText = AppResources.Bladder_Training_Up;
				// The count drops only when the bottom rest ends and the next upward move begins.
				RemainingCount--;
			}

			_sequenceState = SequenceState.Animating;
			PlayAnimation?.Invoke();
		}

		private enum SequenceState
		{
			Animating,
			Delaying
		}
	}
}
