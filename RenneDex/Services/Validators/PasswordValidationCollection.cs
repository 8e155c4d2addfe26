/*
 * The rules a new password must meet: at least MinimumLength characters.
 */
using FluentValidation;
using RenneDex.Strings;

namespace RenneDex.Services.Validators
{
    public class ValidPassword
    {
        public string Password { get; set; }
    }

    public class PasswordValidationCollection : AbstractValidator<ValidPassword>
    {
        public const int MinimumLength = 8;

        public PasswordValidationCollection()
        {
            RuleFor(p => p.Password).NotEmpty().MinimumLength(MinimumLength).WithMessage(AppResources.ResetPassword_MinCharError);
        }
    }
}
