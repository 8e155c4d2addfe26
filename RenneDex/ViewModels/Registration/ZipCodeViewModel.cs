/*
 * Backs the zip-code step of new registration and routes the user by eligibility.
 * NextButtonCommand is enabled while executeNext is set and the zip code has at least five
 * characters, and each ZipCode change re-evaluates it. Pressing it looks the user up by username,
 * names, birth date and zip, and stores the zip and any eligible companies in DataService. It then
 * either confirms a single program with a second lookup or fires the event for company-code entry,
 * multiple programs, ineligibility or no match.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using Microsoft.AppCenter;
using RenneDex.BranelinShared;

using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using RenneDex.Services.Validators;
using RenneDex.StateMachine.Registration;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
	public class ZipCodeViewModel : ViewModel, IDisposable
	{
		readonly NewRegistrationStateMachine newRegStateMachine;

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

			PopupServices.ShowActivityPopup(Strings.AppResources.ZipCode_Confirming);
            var deviceid = AutoFacResolver.Resolve<App>().GetDeviceId;
			await _cloudApi.PostInAppAnonymousCheckpointAsync(deviceid, "RenneDex Next Button", null);

			DependencyService.Get<ICleverTapService>()
							 .TrackEvent("Clicked Next on Zip Code screen", "DeviceId", AutoFacResolver.Resolve<App>().GetDeviceId);

			DependencyService.Get<ICleverTapService>()
				             .ProfilePush(new Dictionary<string, object>() { { "ZipCode", ZipCode } });
			// First, don't pass in a company name
			var response = await _cloudApi.LookupUserVerifiedAsync(DataService.Me.Account.Username,
																   DataService.Me.FirstName,
																   DataService.Me.LastName,
																   DataService.Me.DateOfBirth,
																   null,
																   ZipCode,
																   null).ConfigureAwait(true);
			if(response != null)
			{
				bool confirmed = false;

				// Confirmed when the match is Confirmed, or when exactly one company came back and
				// the match is not Preliminary. For example, a non-Confirmed match with one
				// company counts, a Preliminary one with one company does not, and a null company
				// list compares as false.
				if(response.MatchType == UserEligibilityMatchType.Confirmed)
					confirmed = true;
				else
					if(response.EligibilityCompanies?.Count == 1 && response.MatchType != UserEligibilityMatchType.Preliminary)
						confirmed = true;

				DataService.ZipCode = ZipCode;
				// Cleared first so companies from an earlier lookup don't remain alongside this
				// one's.
				DataService.EligibleCompanies.Clear();

				if(response.EligibilityCompanies?.Count > 0)
					DataService.EligibleCompanies.AddRange(response.EligibilityCompanies);

				// The second lookup adds the company name from the first response and decides
				// eligibility; each failing outcome fires its event and hides the popup before
				// returning.
				if(confirmed)
				{
					// Perform a second lookup with the company name
					var codeResponse = await _cloudApi.LookupUserVerifiedAsync(DataService.Me.Account.Username,
																			   DataService.Me.FirstName,
																			   DataService.Me.LastName,
																			   DataService.Me.DateOfBirth,
																			   response.CompanyName,
																			   ZipCode,
																			   null).ConfigureAwait(true);
					if(codeResponse == null)
					{
						//We did not get a response.  Set to be treated as not eligible.
						await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ZipNotFoundEvent);
						PopupServices.HideActivityPopup();
						return;
					}

					// Ineligible with a rejection title goes to NotEligibleWithReason with that
					// reason passed as the event argument; without a title it is treated as zip
					// not found.
					if(codeResponse.IsEligible == false)
					{
						if(!string.IsNullOrEmpty(codeResponse.ApiRejectionReason?.Title))
						{
							// The user is paired with a program, but is too young or too old for it
							await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.NotEligibleWithReasonEvent, codeResponse.ApiRejectionReason);
							var values = new Dictionary<string, object>
							{
								{ "ZipCode", ZipCode },
								{ "Source", "App" },
								{ "Reason", "Age" }
							};
							DependencyService.Get<ICleverTapService>().TrackEvent("Ineligible", values);

							PopupServices.HideActivityPopup();
							return;
						}

						await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ZipNotFoundEvent);
						PopupServices.HideActivityPopup();
						return;
					}


					// Only an eligible second lookup gets here; its user id and reference become
					// the session's identity, and App Center is tagged with the same id.
					DataService.Me.Id = codeResponse.UserId.ToString();
					DataService.Reference = codeResponse.Reference;

					AppCenter.SetUserId(DataService.Me?.Id);

					await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.Zip1PrgFoundEvent);
				}
				else
				{
					// We didn't get a 100% match back, but we have some possibilities that can aid in the search.
					if(response.MatchType == UserEligibilityMatchType.Preliminary)
					{
						await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.CompanyCodeRequiredEvent);
					}
					// We got multiple matches on the zip code, show the picker screen
					else if(response.EligibilityCompanies?.Count > 1)
					{
						await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ZipNPrgFoundEvent);
					}
					// If something snuck through, send them BACK to the zip page as failed.
					else
					{
						await newRegStateMachine.SubMachineStates.Fire( NewRegistrationStateMachine.NewRegistrationStateEvent.ZipNotFoundEvent);
					}
				}
			}
			else
			{
				await newRegStateMachine.SubMachineStates.Fire(NewRegistrationStateMachine.NewRegistrationStateEvent.ZipNotFoundEvent);
			}

            PopupServices.HideActivityPopup();
            (NextButtonCommand as Command).ChangeCanExecute();
        }

		/// <summary>
		/// The can-execute check only needs five or more characters, so "1234" disables Next and
		/// "12345" enables it, with no digit check here; a null zip counts as too short.
		/// </summary>
		string zipCode;
		/// <summary>
		/// Starts true so Next is usable as soon as a five-character zip is entered.
		/// </summary>
		bool executeNext = true;
		public string ZipCode
		{ 
			get { return zipCode; }
			set
			{ 
				Set(ref zipCode, value);
				(NextButtonCommand as Command).ChangeCanExecute();
			}
		}

		public ZipCodeViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
			if (stateMachine != null)
			{
				newRegStateMachine = stateMachine;
			}

			NextButtonCommand = new Command(async () => await NextButtonTask().ConfigureAwait(true),
											() => executeNext && zipCode?.Length >= 5 );
        }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				//nothing to cleanup
			}
		}
	}
}
