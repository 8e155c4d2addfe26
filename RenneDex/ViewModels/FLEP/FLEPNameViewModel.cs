/*
 * Backs a form where a user the FLEP has not verified confirms first name, last name and email
 * before an account update. Each field setter makes NextButtonCommand re-evaluate, and its
 * can-execute check runs ValidateFields, so the button is enabled only while the fields pass their
 * validators and no save is running. Pressing it validates again, copies the fields onto
 * DataService.Me, sends them to the cloud API, stores login settings and fires NextState on the
 * FLEP machine; a failure shows a message instead.
 */
using System;
using System.Threading.Tasks;
using System.Globalization;

using FluentValidation.Results;

using RenneDex.DeviceInterface;
using RenneDex.Repositories;
using RenneDex.Services;
using RenneDex.Services.Validators;
using RenneDex.StateMachine;
using RenneDex.Strings;

using RenneDex.BranelinShared;
using System.Windows.Input;
using Xamarin.Forms;
using RenneDex.Models.BranelinAPI;
using RenneDex.Models.DB;

namespace RenneDex.ViewModels.FLEP
{
	// This user control is shown when the FLEP returns a non-verified user, and presents them
	// with the option to confirm contact information before creating an account. This control
	// is displayed in step progression with the others.
	public class FLEPNameViewModel : ViewModel, IDisposable
	{
		readonly FLEPStateMachine flepStateMachine;

		readonly BranelinRepository settingsRepository;

		/// <summary>
		/// Double-tap gate: NextButtonTask clears it for the whole save and sets it back at the end
		/// of every path that finishes normally.
		/// </summary>
		bool executeNext = true;
		/// <summary>
		/// Filled by ValidateFields with the failure texts joined by "&lt;br&gt;", then shown
		/// through Registration_NameError_Msg.
		/// </summary>
		string errorMessage;
		Name name;
		Email email;
		public string FirstName
		{
			get => name.FirstName;
			set
			{
				name.FirstName = value;
				(NextButtonCommand as Command).ChangeCanExecute();
			}
		}
		public string LastName
		{
			get => name.LastName;
			set
			{
				name.LastName = value;
				(NextButtonCommand as Command).ChangeCanExecute();
			}
		}
		public string Email
		{
			get => email.EmailAddress;
			set
			{
				email.EmailAddress = value;

				(NextButtonCommand as Command).ChangeCanExecute();
			}
		}

		public ICommand NextButtonCommand { get; private set; }

		async Task NextButtonTask()
		{
			executeNext = false;
			(NextButtonCommand as Command).ChangeCanExecute();

			PopupServices.ShowActivityPopup(Strings.AppResources.FLEP_Saving);

			if(ValidateFields())
			{
				DataService.Me.FirstName = FirstName;
				DataService.Me.LastName = LastName;
				DataService.Me.Account.Email = Email;
				// The username is kept equal to the email, and the Settings saved below store this
				// username.
				DataService.Me.Account.Username = Email;

				var response = await _cloudApi.UpdateAccountInfoAsync(DataService.Me.FirstName,
																	  DataService.Me.LastName,
																	  DataService.Me.Account.Email,
																	  DataService.Me.Account.Phone,
																	  DataService.Password,
																	  (BranelinCloudAPI.Gender)(DataService.Me.Gender ?? (int)BranelinCloudAPI.Gender.Undeclared),
																	  DataService.Token).ConfigureAwait(true);
				// Item1 is the success flag and Item2 the error; a blank error message falls back
				// to the generic server error.
				if(response.Item1)
				{
					// Login settings are saved before NextState fires, so the next step starts
					// with them already stored.
					await settingsRepository.InsertSettingsAsync(new Settings
					{
						Id = DataService.Me.Id,
						Username = DataService.Me.Account.Username,
						Password = DataService.Password,
						Location = HttpServiceUtils.APILocation,
						LocationServer = HttpServiceUtils.APIServerLocation,
						TargetServer = (int)HttpServiceUtils.CurrentApiServer
					}).ConfigureAwait(true);

					await flepStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState);

					DependencyService.Get<ICleverTapService>()
									 .TrackEvent("Contact Confirmed (FLEP)");
				}
				else
				{
					PopupServices.HideActivityPopup();

					var error = response.Item2;

					await PopupServices.DisplayMessage(AppResources.FLEPView_ErrorLoginTitle,
													   string.IsNullOrWhiteSpace(error.Message) ? AppResources.GenericServerError : error.Message,
													   null,
													   AppResources.FLEPView_ErrorCancelButton);
				}
			}
			else
			{
				var message = string.Format(CultureInfo.CurrentCulture, AppResources.Registration_NameError_Msg, errorMessage);
				PopupServices.HideActivityPopup();

				await PopupServices.DisplayMessage( AppResources.Registration_NameError_Title,
													 message,
													 AppResources.Registration_NameError_OK,
													 string.Empty );
			}

			// Success reaches here with the popup still showing, so it is hidden here; resetting
			// executeNext then re-enables the command if the fields are still valid.
			PopupServices.HideActivityPopup();
			executeNext = true;
			(NextButtonCommand as Command).ChangeCanExecute();
		}

		public FLEPNameViewModel(FLEPStateMachine stateMachine, BranelinRepository branelinRepository, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {


			if (stateMachine != null)
			{
				flepStateMachine = stateMachine;
			}

			if (branelinRepository != null)
			{
				settingsRepository = branelinRepository;
			}

			// Seeds from the current user, using empty strings when DataService.Me or its parts
			// are null; the email holder starts from the username, not the account email.
			name = new Name { FirstName = DataService.Me?.FirstName ?? "",
                              LastName  = DataService.Me?.LastName ?? ""};

			email = new Email{ EmailAddress = DataService.Me?.Account?.Username ?? "" };

            NextButtonCommand = new Command(async () => await NextButtonTask().ConfigureAwait(true),
											() => executeNext && ValidateFields());
		}

		/// <summary>
		/// Runs both as the command's can-execute check and before saving. An email failure comes
		/// first, using the validator's first message or EmailEntryError, then one line per
		/// FirstName or LastName failure, each piece ending in "&lt;br&gt;". For example, a bad
		/// email plus a FirstName failure gives the email message, "&lt;br&gt;",
		/// FirstNameErrorMessage, "&lt;br&gt;". Returns false when either validator fails.
		/// </summary>
		bool ValidateFields()
		{
			errorMessage = string.Empty;

			var goodNames = true;

			var emailValidator = new EmailValidationCollection();
			var emailResult = emailValidator.Validate(email);

			if(!emailResult.IsValid)
			{
				goodNames = false;
				if(emailResult.Errors.Count > 0)
					errorMessage = emailResult.Errors[0].ErrorMessage;
				else
					errorMessage = AppResources.EmailEntryError;

				errorMessage += "<br>";
			}

			var validator = new NameValidationCollection();
			var results = validator.Validate(name);


			if(!results.IsValid)
			{
				goodNames = false;
				foreach(var failure in results.Errors)
				{
					// Failures on other properties still make the result false but add no text.
					if(failure.PropertyName == "FirstName")
					{
						errorMessage += AppResources.FirstNameErrorMessage + "<br>";
					}
					else if(failure.PropertyName == "LastName")
					{
						errorMessage += AppResources.LastNameErrorMessage + "<br>";
					}
				}
			}

			return goodNames;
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
