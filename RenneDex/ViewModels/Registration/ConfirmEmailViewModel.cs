/*
 * Backs a registration screen where the user confirms or edits an email address and hands the
 * outcome back through a task the caller awaits. Init must run first: it records the starting
 * address, creates a fresh completion source and logs a screen view. The next command trims and
 * validates the entered address. An unchanged address seeds the data cache and starts the
 * activation state machine, then completes with an empty string; a changed one shows an activity
 * popup and completes with the new address.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Services.Validators;
using RenneDex.StateMachine.Registration;
using Xamarin.Forms;

namespace RenneDex.ViewModels.Registration
{
    public class ConfirmEmailViewModel : ViewModel
    {
        #region Variables

        /// <summary>
        /// Replaced on every Init, so a caller must read it after Init; TrySetResult keeps a second
        /// completion attempt from throwing.
        /// </summary>
        public TaskCompletionSource<string> Completion;
        private readonly IDataCache _dataCache;
        private readonly IEventService _eventService;
        private readonly IPopupService _popupService;
        private string _originalEmail;

        private bool _executing;
        private bool _isEmailInvalid;
        private Color textBackColor;
        private string _email;

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter re-queries the command, so a bound button turns disabled while a run is in
        /// progress and enabled again afterwards.
        /// </summary>
        private bool Executing
        {
            get => _executing;

            set
            {
                _executing = value;
                NextButtonCommand?.ChangeCanExecute();
            }
        }

        public bool IsEmailInvalid
        {
            get => _isEmailInvalid;

            set => Set(ref _isEmailInvalid, value);
        }

        public Color TextBackColor
        {
            get => textBackColor;

            set => Set(ref textBackColor, value);
        }

        public string Email
        {
            get => _email;

            set => Set(ref _email, value);
        }

        #endregion

        #region Commands

        public Command NextButtonCommand { get; }

        private async void NextTask()
        {            
            Executing = true;

            var email = _email?.Trim();

            var emailValidator = new EmailValidationCollection();
            var emailValidation = await emailValidator.ValidateAsync(new Email
            {
                EmailAddress = email
            });            
            // Completion is left pending here, so the user can correct the address and try again.
            if (!emailValidation.IsValid)
            {
                IsEmailInvalid = true;
                Executing = false;
                return;
            }

            if (_originalEmail == email)
            {
                // if the email has not changed, no need to go through activation process                
                _dataCache.Me = new MeObject()
                {
                    Account = new Account()
                    {
                        Username = email,
                        Email = email,
                    }
                };
                AutoFacResolver.Resolve<NewRegistrationStateMachine>().StartMachine(NewRegistrationStateMachine.NewRegistrationStateEvent.ActivateUserEvent);
                Completion.TrySetResult(string.Empty);
            }
            else
            {
                await _popupService.ShowActivityPopup();
                Completion.TrySetResult(email);
            }

            Executing = false;

        }

        #endregion

        #region Methods

        public ConfirmEmailViewModel(IDataCache dataCache, IEventService eventService, IPopupService popupService)
        {
            _dataCache = dataCache;
            _eventService = eventService;
            _popupService = popupService;

            NextButtonCommand = new Command(NextTask, () => !Executing);
        }

        public void Init(string email)
        {
            // Both fields get the same value, so submitting without edits takes the unchanged
            // path.
            Email = _originalEmail = email;
            Completion = new TaskCompletionSource<string>();
            IsEmailInvalid = false;

            TextBackColor = HttpServiceUtils.GetServerColor(HttpServiceUtils.CurrentApiServer);
            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>()
            {
                { "screen", "onboarding - confirm email" }
            });
        }

        #endregion
    }
}
