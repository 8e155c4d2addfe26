/*
 * The rule a first or last name on the registration form must meet: made of letters, with the
 * spaces, hyphens, apostrophes and dots that names carry.
 */
using FluentValidation;
using RenneDex.Strings;

namespace RenneDex.Services.Validators
{
    public class RegistrationNameValidator : AbstractValidator<RegistrationNameValidation>
    {
        public RegistrationNameValidator()
        {
            RuleFor(n => n.Name).NotEmpty().Matches(@"^[\p{L}\p{M}][\p{L}\p{M}' .\-]*$")
                .WithMessage(AppResources.Registration_NameError_Msg);
        }
    }
}
