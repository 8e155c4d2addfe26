/*
 * Drives the registration step where the user picks one gender option, keeps the three check boxes
 * mutually exclusive, and gates the Next button on a choice being made. Each box setter records
 * the matching Gender value and clears the other two boxes. The command's can-execute check
 * requires both ExecuteNext and a chosen gender. Running the command saves the choice on
 * DataService.Me, advances the registration sub state machine, then reports a checkpoint and a
 * tracking event with the device id.
 */
using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.Services.BranelinCloudAPI;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
    public class GenderRaceViewModel : ViewModel, IDisposable
    {
		readonly NewRegistrationStateMachine newRegistrationStateMachine;

		bool executeNext;
		/// <summary>
		/// Every write re-queries the Next command, so the button follows this flag at once.
		/// </summary>
		public bool ExecuteNext
		{
			get => executeNext;
			set
			{
				Set(ref executeNext, value);
				(NextButtonCommand as Command).ChangeCanExecute();
			}
		}

		/// <summary>
		/// Selection shared by the three box setters, HaveMandatoryData and the Next command.
		/// </summary>
		Gender gender;

		public ICommand NextButtonCommand { get; private set; }

		public string Instructions { get => AppResources.FLEP_Instructions; }

		public string Male { get => AppResources.Male; }
		public string Female { get => AppResources.Female; }
		public string Diverse { get => AppResources.Diverse; }

		bool maleChecked;
		public bool MaleChecked
		{
			get => maleChecked;
			set
			{
				Set(ref maleChecked, value);
				// Only a true value does anything more; the false writes it makes to the other
				// boxes stop there, so the setters do not loop into each other.
				if (value)
				{
					gender = Gender.Male;
					FemaleChecked = false;
					DiverseChecked = false;
					(NextButtonCommand as Command).ChangeCanExecute();
				}
			}
		}

		bool femaleChecked;
		public bool FemaleChecked
		{
			get => femaleChecked;
			set
			{
				Set(ref femaleChecked, value);
				if (value)
				{
					gender = Gender.Female;
					MaleChecked = false;
					DiverseChecked = false;
					(NextButtonCommand as Command).ChangeCanExecute();
				}
			}
		}

		bool diverseChecked;
		public bool DiverseChecked
		{
			get => diverseChecked;
			set
			{
				Set(ref diverseChecked, value);
				if (value)
				{
					gender = Gender.GenderDiverse;
					MaleChecked = false;
					FemaleChecked = false;
					(NextButtonCommand as Command).ChangeCanExecute();
				}
			}
		}


		public GenderRaceViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
		{
			NextButtonCommand = new Command(async () =>
			{
				// Writes the field directly, then re-queries so the button disables while the step
				// runs.
				executeNext = false;
				(NextButtonCommand as Command).ChangeCanExecute();
				DataService.Me.Gender = (int)gender;

				// The transition is awaited before reporting, so the checkpoint and tracking run
				// after the state change completes.
				await newRegistrationStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);

				//report
				string id = AutoFacResolver.Resolve<App>().GetDeviceId;

				await _cloudApi.PostInAppCheckpointAsync(DataService.Me?.Id,
					"RenneDex Next Button", id).ConfigureAwait(true);

				Dictionary<string, object> dict
				= new Dictionary<string, object>
				{
							{ "DeviceId", id },
							{ "Gender", gender.ToString() }
				};
				// The event carries the enum name, for example "Female", not its int value.
				DependencyService.Get<ICleverTapService>().TrackEvent("Clicked Next on gender screen", dict);

				(NextButtonCommand as Command).ChangeCanExecute();
				return;
			}, () =>
			{
				return ExecuteNext && HaveMandatoryData();
			});

			// The command must exist before this point, because the box setters below call
			// ChangeCanExecute on it.
			if (stateMachine != null)
				newRegistrationStateMachine = stateMachine;

			// Restores a saved choice; any other stored value leaves every box unchecked and Next
			// disabled.
			if (DataService.Me?.Gender == (int)Gender.Female)
				FemaleChecked = true;
			else if (DataService.Me?.Gender == (int)Gender.Male)
				MaleChecked = true;
			else if (DataService.Me?.Gender == (int)Gender.GenderDiverse)
				DiverseChecked = true;
		}

		bool HaveMandatoryData()
		{
			if(gender == Gender.Unspecified)
				return false;

			return true;
		}

		#region IDisposable Support
		/// <summary>
		/// Nothing is held here to release.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
