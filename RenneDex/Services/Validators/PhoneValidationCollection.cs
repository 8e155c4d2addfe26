/*
 * FluentValidation rule for the Phone wrapper: PhoneNumber passes when it is null or holds only
 * digits, parentheses, plus, minus and whitespace, and otherwise fails with
 * AppResources.PhoneNumberEntryError.
 */
using System.Text.RegularExpressions;

using FluentValidation;
using RenneDex.Strings;

namespace RenneDex.Services.Validators
{
    public class Phone
    {
        public string PhoneNumber
        {
            get;
            set;
        }
    }

    public class PhoneValidationCollection : AbstractValidator<Phone>
    {
        public PhoneValidationCollection()
        {
            RuleFor(phone => phone.PhoneNumber).Must(phone =>
            {
                // The * quantifier lets an empty string pass; "+1 (20) 30-40" matches, while "20x"
                // fails on the x.
                var r = new Regex(@"^[0-9()\+\-\s]*$");

                if (phone != null && !r.IsMatch(phone))
                {
                    return false;
                }
                return true;
            }).WithMessage(AppResources.PhoneNumberEntryError);
        }
    }
}
