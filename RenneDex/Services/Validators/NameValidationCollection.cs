/*
 * The rules a member's name must meet: both first and last name given.
 */
using FluentValidation;
using RenneDex.Strings;

namespace RenneDex.Services.Validators
{
    public class Name
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class NameValidationCollection : AbstractValidator<Name>
    {
        public NameValidationCollection()
        {
            RuleFor(name => name.FirstName).NotEmpty().WithMessage(AppResources.FirstNameErrorMessage);
            RuleFor(name => name.LastName).NotEmpty().WithMessage(AppResources.LastNameErrorMessage);
        }
    }
}
