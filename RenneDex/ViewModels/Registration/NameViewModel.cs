/*
 * Collects the user's first and last name for registration and checks them with the Name
 * validators before advancing. Both name properties read and write a Name model, and each write
 * re-queries the Next command. The button is enabled only while ExecuteNext is true and both
 * trimmed names are non-empty. NextButtonTask disables the button, posts a checkpoint, then
 * validates: on success it stores the names on DataService.Me and fires NextState; on failure it
 * posts an error checkpoint, shows a popup built from the messages ValidateFields collected, and
 * re-enables executeNext.
 */
using FluentValidation.Results;
using RenneDex.AppTracking;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.Services.BranelinCloudAPI;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
    public class NameViewModel : ViewModel, IDisposable
    {
		readonly NewRegistrationStateMachine newRegistrationStateMachine;
		string errorMessage;

		bool executeNext;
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
		/// Model passed to NameValidationCollection; it holds the text the user types.
		/// </summary>
		Services.Validators.Name name;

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
		public ICommand NextButtonCommand { get; private set; }

		public async Task NextButtonTask()
        {
			executeNext = false;
			(NextButtonCommand as Command).ChangeCanExecute();

			//report to server
			string id = AutoFacResolver.Resolve<App>().GetDeviceId;
			await _cloudApi.PostInAppCheckpointAsync(DataService.Me?.Id,
				"RenneDex Next Button", id).ConfigureAwait(true);

			// Validation runs after the checkpoint post is awaited, so the checkpoint is sent
			// whether or not the names pass.
			if (ValidateFields())
			{
				DataService.Me.FirstName = FirstName;
				DataService.Me.LastName = LastName;

				// move to next step in machine
				await newRegistrationStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);

			}
			else
			{
				//report
				await _cloudApi.PostInAppCheckpointAsync(DataService.Me?.Id,
					"RenneDex Name Error", id).ConfigureAwait(true);

				// errorMessage fills the resource format's placeholder; it holds "<br>"-separated
				// lines from ValidateFields.
				var message = String.Format(CultureInfo.CurrentCulture,
					AppResources.Registration_NameError_Msg,
					errorMessage);

				await PopupServices.DisplayMessage(AppResources.Registration_NameError_Title,
					message, AppResources.Registration_NameError_OK, string.Empty, false).ConfigureAwait(true);


				// Only the failure path sets this back, letting the user correct the names and try
				// again.
				executeNext = true;
			}

			(NextButtonCommand as Command).ChangeCanExecute();
		}

        public NameViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
        {
			if (stateMachine != null)
				newRegistrationStateMachine = stateMachine;

			// Missing saved names become empty strings, so the getters start non-null and the
			// button starts disabled.
			name = new Services.Validators.Name { FirstName = DataService.Me?.FirstName ?? "", LastName = DataService.Me?.LastName ?? "" };

			NextButtonCommand = new Command(async () =>
			{
				await NextButtonTask().ConfigureAwait(true);
			}
			, () =>
			{
				// Trimming means names made only of spaces still keep the button disabled.
				return ExecuteNext && !string.IsNullOrEmpty(FirstName?.Trim()) && !string.IsNullOrEmpty(LastName?.Trim());
			});
		}

		/// <summary>
		/// Returns false if any rule fails, and rebuilds errorMessage from scratch on each call.
		/// Each failure on FirstName or LastName appends that field's message plus "&lt;br&gt;", so
		/// a field failing two rules adds its message twice. Failures on other properties still
		/// return false but add no text. For example, if both names fail one rule each,
		/// errorMessage becomes FirstNameErrorMessage + "&lt;br&gt;" + LastNameErrorMessage +
		/// "&lt;br&gt;".
		/// </summary>
		bool ValidateFields()
		{
			errorMessage = string.Empty;
			bool returnValue = true;

			ValidationResult results = (new Services.Validators.NameValidationCollection()).Validate(name);
			if (!results.IsValid)
			{
				returnValue = false;

				foreach (ValidationFailure failure in results.Errors)
				{
					if (failure.PropertyName == "FirstName")
						errorMessage += AppResources.FirstNameErrorMessage + "<br>";
					else if (failure.PropertyName == "LastName")
						errorMessage += AppResources.LastNameErrorMessage + "<br>";
				}
			}
			return returnValue;
		}

		#region IDisposable Support
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Calls Dispose(true), which releases nothing here, and tells the runtime not to run a
		/// finalizer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
