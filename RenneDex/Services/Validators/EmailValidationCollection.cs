/*
 * The rules an email address must meet at sign-up and sign-in: present and well formed.
 */
using FluentValidation;
using RenneDex.Strings;

namespace RenneDex.Services.Validators
{
    public class Email
    {
        public string EmailAddress { get; set; }
    }

    public class EmailValidationCollection : AbstractValidator<Email>
    {
        public EmailValidationCollection()
        {
            RuleFor(email => email.EmailAddress).NotEmpty().EmailAddress().WithMessage(AppResources.EmailEntryError);
        }
    }
}
