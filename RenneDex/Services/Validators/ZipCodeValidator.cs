/*
 * The rule a ZIP code on the registration form must meet where the form asks for one (United
 * States): five digits, optionally followed by a dash and four more. Where it is not asked for,
 * any value passes.
 */
using FluentValidation;

namespace RenneDex.Services.Validators
{
    public record ZipCodeValidation(string ZipCode, bool IsEnabled);

    public class ZipCodeValidator : AbstractValidator<ZipCodeValidation>
    {
        public ZipCodeValidator()
        {
            RuleFor(z => z.ZipCode).NotEmpty().Matches(@"^\d{5}(-\d{4})?$").When(z => z.IsEnabled);
        }
    }
}
