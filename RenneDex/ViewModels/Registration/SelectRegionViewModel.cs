/*
 * Backs the region step of new registration. When the registration machine raises
 * OnNewUserLocationState, the handler reads stored settings, fills Locations from the live server
 * names and sets DefaultLocation to the stored region's position. Picker changes store the chosen
 * text in Location and post an anonymous checkpoint. Pressing Next writes Location into
 * HttpServiceUtils.APILocation, fires NextState and then logs analytics. Dispose removes the
 * state-machine subscription.
 */
using RenneDex.DeviceInterface;
using RenneDex.Extensions;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;

using RenneDex.BranelinShared;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
	public class SelectRegionViewModel : ViewModel, IDisposable
	{
        readonly NewRegistrationStateMachine newRegStateMachine;
		readonly BranelinRepository settingsRepository;

		/// <summary>
		/// Defaults to false and is the command's only condition, so Next stays disabled until
		/// ExecuteNext is set true.
		/// </summary>
		bool executeNext;
		string pickerTitle;
		/// <summary>
		/// Holds the region text: first the stored or default value, then whatever display string
		/// the picker selects.
		/// </summary>
		string Location;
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

		async Task NextButtonTask()
		{
			//prevent double click 
			executeNext = false;
			(NextButtonCommand as Command).ChangeCanExecute();

			// Set before the transition so whatever the next state starts already sees the chosen
			// region.
			HttpServiceUtils.APILocation = Location;

			await newRegStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

            var deviceid = AutoFacResolver.Resolve<App>().GetDeviceId;
            await _cloudApi.PostInAppAnonymousCheckpointAsync(deviceid, "RenneDex Next Button", null);
			var values = new Dictionary<string, object>
			{
				{ "DeviceId", deviceid },
				{ "Location", Location }
			};
			DependencyService.Get<ICleverTapService>()
							 .TrackEvent("Clicked Next on location screen", values);

			(NextButtonCommand as Command).ChangeCanExecute();
		}
		public string PickerTitle
		{
			get => pickerTitle;
			set => Set(ref pickerTitle, value);
		}
		public ObservableCollection<string> Locations
		{
			get;
		}

		int defaultLocation;
		public int DefaultLocation
		{
			get { return defaultLocation; }
			set { Set(ref defaultLocation, value); }
		}

		public SelectRegionViewModel(NewRegistrationStateMachine stateMachine, BranelinRepository branelinRepository, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
			if (stateMachine != null)
			{
				stateMachine.OnNewUserLocationState += NewRegStateMachine_OnNewUserLocationState;
				newRegStateMachine = stateMachine;
			}

            if (branelinRepository != null)
            {
                settingsRepository = branelinRepository;
            }

            Locations = new ObservableCollection<string>();

            NextButtonCommand = new Command(async () => await NextButtonTask().ConfigureAwait(true),
                                            () => executeNext );
        }

		internal async void SelectedIndexChanged(object sender,EventArgs e)
		{

			if (sender != null)
			{
				var pickerSrc = (Picker)sender;

				Location = pickerSrc.SelectedItem as string;

				var deviceid = AutoFacResolver.Resolve<App>().GetDeviceId;
				await _cloudApi.PostInAppAnonymousCheckpointAsync(deviceid, "RenneDex Location Changed", Location);
			}
		}

		private async void NewRegStateMachine_OnNewUserLocationState(object sender, EventArgs e)
		{
			PopupServices.ShowActivityPopup(AppResources.GenericLoading);
			var settings = await settingsRepository.GetSettingsAsync().ConfigureAwait(true);
			// A missing settings row or an empty stored location falls back to
			// LoginView_Location_US.
			Location = string.IsNullOrEmpty(settings?.Location) ? AppResources.LoginView_Location_US : settings.Location;
			Locations.Clear();
			List<string> unique;

			var index = 0;
			var selection = 0;

			unique = HttpServiceUtils.GetUniqueLiveServerNames();

			// With no live server names the list holds only the US default, selected at index 0.
			if (unique.Count == 0)
			{
				Locations.Add(AppResources.LoginView_Location_US);
				DefaultLocation = 0;
			}
			else
			{
				// Display text passes through FirstLetterToUpperCaseOrConvertNullToEmptyString,
				// while matching compares the raw name ignoring case. For example, names "us" and
				// "eu" with Location "EU" select index 1; when nothing matches, selection stays 0,
				// the first entry.
				foreach (var item in unique)
				{
					Locations.Add(item.FirstLetterToUpperCaseOrConvertNullToEmptyString());
					if( !string.IsNullOrEmpty(Location) && item.Equals(Location,StringComparison.InvariantCultureIgnoreCase) )
					{
						selection = index;
					}
					index++;
				}

				//repository is *technically* async so this is safer, we'll just update the default when we get it back
				DefaultLocation = selection;
			}

			DependencyService.Get<ICleverTapService>().TrackEvent("Viewed Location Screen", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);

			PopupServices.HideActivityPopup();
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
			if(disposing && newRegStateMachine != null)
			{
				newRegStateMachine.OnNewUserLocationState -= NewRegStateMachine_OnNewUserLocationState;
			}
		}
	}
}
