/*
 * Backs the tutorial screen. SetStateMachineStates fills the four display texts and the sub state
 * machine. Each of the two commands then stores in the shared data cache whether the user picked
 * optional mode, and fires NextState on that machine. Both commands share the Executing flag,
 * whose setter refreshes their can-execute state, so one tap disables both buttons.
 */
using System;
using System.Windows.Input;
using Appccelerate.StateMachine;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
	public class TutorialViewModel : ViewModel, IDisposable
	{
		/// <summary>
		/// Assigned only through SetStateMachineStates, and both commands fire on it, so it must be
		/// non-null before either command runs.
		/// </summary>
		IAsyncStateMachine<IComparable, IComparable> subMachineStates;

		readonly IDataCache _dataCache;
		readonly IDebugService _debugService;

		bool executing;
		ICommand optionsCommand, nextCommand;
		string titleText, hintText, startText, startWithOptionsText;

		public bool Executing
		{
			get
			{
				return executing;
			}
			set
			{
				// Re-querying CanExecute after the flag changes is what greys out the bound
				// buttons; without it they keep the state computed before the tap.
				Set(ref executing, value);
				(OptionsCommand as Xamarin.CommunityToolkit.ObjectModel.AsyncCommand)?.ChangeCanExecute();
				(NextCommand as Xamarin.CommunityToolkit.ObjectModel.AsyncCommand)?.ChangeCanExecute();
			}
		}

		/// <summary>
		/// Built on first get and cached, so bindings always see one instance. The trailing false
		/// arguments stop a new run while one is still in progress.
		/// </summary>
		public ICommand OptionsCommand
			=> optionsCommand ??
				(optionsCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(async () =>
				{
					Executing = true;
					_dataCache.InOptionalMode = true;
					_debugService.TrackEvent("Practice/Tutorial", new System.Collections.Generic.Dictionary<string, string>() { { "USERID", _dataCache.Me?.Id } });
					await subMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				}, () => !executing, null, false, false));

		public ICommand NextCommand
			=> nextCommand ??
				(nextCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(async() =>
				{
					Executing = true;
					_dataCache.InOptionalMode = false;
					await subMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				}, () => !executing, null, false, false));

		public string TitleText
		{
			get => titleText;
			set => Set(ref titleText, value);
		}

		public string HintText
		{
			get => hintText;
			set => Set(ref hintText, value);
		}

		public string StartText
		{
			get => startText;
			set => Set(ref startText, value);
		}

		public string StartWithOptionsText
		{
			get => startWithOptionsText;
			set => Set(ref startWithOptionsText, value);
		}

		public TutorialViewModel(IDataCache dataCache, IDebugService debugService)
		{
			_dataCache = dataCache;
			_debugService = debugService;
		}

		/// <summary>
		/// Only non-empty texts and a non-null machine overwrite the current values, so a repeat
		/// call with empty or null arguments keeps what was set before.
		/// </summary>
		public void SetStateMachineStates(string titleToShow, string textToShow, string startText, string startWithOptionsText, IAsyncStateMachine<IComparable, IComparable> subMachineStates)
		{
			if (!string.IsNullOrEmpty(titleToShow))
			{
				TitleText = titleToShow;
			}

			if (!string.IsNullOrEmpty(textToShow))
			{
				HintText = textToShow;
			}

			if (!string.IsNullOrEmpty(startText))
			{
				StartText = startText;
			}

			if (!string.IsNullOrEmpty(startWithOptionsText))
			{
				StartWithOptionsText = startWithOptionsText;
			}

			if (subMachineStates != null)
			{
				this.subMachineStates = subMachineStates;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{

		}
	}
}
