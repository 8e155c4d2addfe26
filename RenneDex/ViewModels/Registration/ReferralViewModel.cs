/*
 * Backs the referral-source step of new registration. When the registration machine raises
 * OnNewUserReferralState, the handler loads sources for the first eligible company and rebuilds
 * ReferralChoices with a placeholder prompt first. The picker's selection handler records the
 * chosen source, treating the placeholder as no choice, and NextButtonCommand is enabled only with
 * executeNext set and a source chosen. Pressing it logs analytics, sends the source to the cloud
 * API and fires NextState. Dispose removes the state-machine subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenneDex.BranelinShared;

using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
	public class ReferralViewModel : ViewModel, IDisposable
	{
		readonly NewRegistrationStateMachine newRegistrationStateMachine;

		string selectedReferralSource;
		/// <summary>
		/// Defaults to false, so the command stays disabled until ExecuteNext is set true; the
		/// property setter also re-evaluates the command.
		/// </summary>
		bool executeNext;
		public bool ExecuteNext
		{
			get { return executeNext; }
			set
			{
				Set(ref executeNext, value);
				(NextButtonCommand as Command).ChangeCanExecute();
			}
		}
		public ICommand NextButtonCommand { get; private set; }

		public async Task NextButtonTask()
		{
			//prevent double click 
			executeNext = false;
			(NextButtonCommand as Command).ChangeCanExecute();

			PopupServices.ShowActivityPopup(Strings.AppResources.FLEP_Saving);
			var deviceid = AutoFacResolver.Resolve<App>().GetDeviceId;
			await _cloudApi.PostInAppCheckpointAsync(DataService.Me?.Id, "RenneDex Next Button", deviceid);
			var values = new System.Collections.Generic.Dictionary<string, object>
			{
				{ "DeviceId", deviceid },
				{ "Referral", selectedReferralSource }
			};
			DependencyService.Get<ICleverTapService>()
							 .TrackEvent("Clicked Next on Referral screen", values);

			// Sends the user's email, names and birth date along with the chosen source.
			await _cloudApi.UpdateReferralSourceAsync(DataService.Me?.Account?.Email
													, DataService.Me?.FirstName
													, DataService.Me?.LastName
													, DataService.Me?.DateOfBirth
													, selectedReferralSource);

			await newRegistrationStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

			PopupServices.HideActivityPopup();
			(NextButtonCommand as Command).ChangeCanExecute();
		}

		/// <summary>
		/// Title shown on the picker after the placeholder row is picked; platforms other than
		/// Android and iOS get an empty string.
		/// </summary>
		public string Placeholder
		{
			get
			{
				switch(Device.RuntimePlatform)
				{
					case Device.Android:
						return Strings.AppResources.Registration_ReferralPlaceholder_Android;
					case Device.iOS:
						return Strings.AppResources.Registration_ReferralPlaceholder_iOS;
					default:
						return "";
				}
			}
		}

		public ObservableCollection<string> ReferralChoices { get; }

		public ReferralViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
		{
			if(stateMachine != null)
			{
				stateMachine.OnNewUserReferralState += StateMachine_OnNewUserReferralState;
				newRegistrationStateMachine = stateMachine;
			}

			ReferralChoices = new ObservableCollection<string>();

			NextButtonCommand = new Command(async () => await NextButtonTask().ConfigureAwait(true),
											()=> executeNext && !String.IsNullOrEmpty( selectedReferralSource));
		}

		async void StateMachine_OnNewUserReferralState(object sender, EventArgs e)
		{
			PopupServices.ShowActivityPopup(Strings.AppResources.GenericLoading);
			// Only the first eligible company is used; with none, an empty name is sent.
			var companyName = DataService.EligibleCompanies?.FirstOrDefault()?.CompanyName ?? string.Empty;
			var choices = await _cloudApi.GetReferralSourcesAsync(companyName).ConfigureAwait(true);
			PopupServices.HideActivityPopup();
			if(choices == null)
			{
				//Couldn't find an program, something has gone wrong.  Just go to the next screen.
				await newRegistrationStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);
				return;
			}
			// Clearing first lets a repeated entry into the state rebuild the list instead of
			// appending; the placeholder sits at index 0 as the prompt row.
			ReferralChoices.Clear();
			ReferralChoices.Add(Strings.AppResources.Registration_PickerScroll_Placeholder);
			foreach(var choice in choices.ReferralSources)
				ReferralChoices.Add(choice);
		}

		internal void SelectedIndexChanged(object sender, EventArgs e)
		{

			if(sender != null)
			{
				// The sender must be a Picker; any other type throws InvalidCastException.
				var pickerSrc = (Picker)sender;
				var selection = pickerSrc.SelectedItem as string;

				//Clear out the selection if it was our placeholder
				if(selection == Strings.AppResources.Registration_PickerScroll_Placeholder)
				{
					selectedReferralSource = String.Empty;
					// Resetting to -1 leaves the picker with no selection and shows Placeholder as
					// its title, so the prompt row never counts as a choice.
					pickerSrc.SelectedIndex = -1;
					pickerSrc.Title = Placeholder;
				}
				else
					selectedReferralSource = selection;

				(NextButtonCommand as Command).ChangeCanExecute();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Detaches only when a machine was supplied, matching the constructor's guarded
			// subscribe.
			if(disposing && newRegistrationStateMachine != null)
			{
				newRegistrationStateMachine.OnNewUserReferralState -= StateMachine_OnNewUserReferralState;
			}
		}
	}
}
