/*
 * Backs a support screen with three commands: retry the registration step, compose a support
 * email, or dial the support number. Each command is built lazily on first read of its property
 * and shares the _isExecuting flag, which each sets at start and clears at the end. Every
 * can-execute check returns false while that flag is set, but the IsExecuting setter only asks
 * TryAgainCommand to re-query. Errors from email composing show a popup; dialer errors are
 * ignored.
 */
using RenneDex.AppTracking;
using RenneDex.DeviceInterface;
using RenneDex.BranelinShared;
using RenneDex.Services;
using static RenneDex.Services.BranelinCloudAPI;
using RenneDex.StateMachine.Registration;
using RenneDex.Strings;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
	public class JhSupportViewModel : ViewModel
	{
		bool _isExecuting;
		ICommand _tryAgainCommand;
		ICommand _supportEmailCommand;
		ICommand _phoneNumberCommand;
		readonly NewRegistrationStateMachine _stateMachine;

		public string SupportEmail => "support@helpdesk.example";
		public string SupportPhoneNumber => "(555) 010-0100";

		bool IsExecuting
		{
			get { return _isExecuting; }
			// Writes the field and then re-queries only TryAgainCommand; the other two commands
			// are not notified.
			set
			{
				_isExecuting = value;
				(TryAgainCommand as Command)?.ChangeCanExecute();
			}
		}

		public ICommand TryAgainCommand
		{
			get
			{
				// Built once and reused on later reads of the property.
				if (_tryAgainCommand == null)
					_tryAgainCommand = new Command(async () =>
					{
						IsExecuting = true;

						// Fires NextState on the registration sub state machine, the same event
						// the other registration screens use to move on.
						await _stateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);

						IsExecuting = false;
					}, () =>
					{
						return !_isExecuting;
					});

				return _tryAgainCommand;
			}
		}

		public ICommand SupportEmailCommand
		{
			get
			{
				if (_supportEmailCommand == null)
					_supportEmailCommand = new Command(async () =>
					{
						IsExecuting = true;

						try
						{
							var recipients = new List<string> { SupportEmail };

							var message = new EmailMessage
							{
								Subject = AppResources.Support_EmailSubject,
								Body = AppResources.Support_EmailBody,
								To = recipients
							};
							// Xamarin.Essentials throws FeatureNotSupportedException when the
							// device cannot compose email.
							await Email.ComposeAsync(message).ConfigureAwait(true);
						}
						catch (FeatureNotSupportedException)
						{
							// Both catch blocks show the same popup, so the user sees one message
							// for any failure.
							await PopupServices.DisplayMessage(AppResources.Support_EmailErrorTitle,
							AppResources.Support_EmailErrorMessage,
							AppResources.Support_EmailErrorOK, "",
							false).ConfigureAwait(true);
						}
						catch (Exception)
						{
							await PopupServices.DisplayMessage(AppResources.Support_EmailErrorTitle,
							AppResources.Support_EmailErrorMessage,
							AppResources.Support_EmailErrorOK, "",
							false).ConfigureAwait(true);
						}

						IsExecuting = false;
					}, () =>
					{
						return !_isExecuting;
					});

				return _supportEmailCommand;
			}
		}

		public ICommand PhoneNumberCommand
		{
			get
			{
				if (_phoneNumberCommand == null)
					_phoneNumberCommand = new Command(() =>
					{
						IsExecuting = true;

						try
						{
							// Any exception here is swallowed without a message.
							PhoneDialer.Open(SupportPhoneNumber);
						}
						catch (Exception)
						{ }

						IsExecuting = false;
					}, () =>
					{
						return !_isExecuting;
					});

				return _phoneNumberCommand;
			}
		}

		/// <summary>
		/// A null stateMachine leaves _stateMachine unset.
		/// </summary>
		public JhSupportViewModel(NewRegistrationStateMachine stateMachine, BranelinCloudAPI branelinCloudApi) : base(branelinCloudApi)
		{
			if (stateMachine != null)
				_stateMachine = stateMachine;
		}
	}
}
