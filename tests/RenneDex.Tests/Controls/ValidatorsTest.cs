/*
 * Each case runs one validator on one model built from the inline data and checks only IsValid,
 * except the last, which checks which property failed.
 */
using System.Linq;
using RenneDex.Services.Validators;
using Xunit;

namespace RenneDex.Tests.Controls
{
    // The registration and sign-in screens let a member go on only when these rules pass.
    public class ValidatorsTest
    {
        /// <summary>
        /// Letters, accented letters, and hyphens or apostrophes inside a name pass; digits, an
        /// empty name and a leading hyphen fail.
        /// </summary>
        [Theory]
        [InlineData("Anne-Marie", true)]
        [InlineData("O'Brien", true)]
        [InlineData("José", true)]
        [InlineData("R2D2", false)]
        [InlineData("", false)]
        [InlineData("-Ann", false)]
        public void RegistrationNameAcceptsLettersOnly(string name, bool valid)
        {
            Assert.Equal(valid, new RegistrationNameValidator().Validate(new RegistrationNameValidation(name)).IsValid);
        }

        /// <summary>
        /// The last column is the expected result: with checking off (enabled false) any text
        /// passes, even empty text or letters; with it on, five digits or five plus four pass,
        /// while four digits or empty text fail.
        /// </summary>
        [Theory]
        [InlineData("12345", true, true)]
        [InlineData("12345-6789", true, true)]
        [InlineData("1234", true, false)]
        [InlineData("", true, false)]
        [InlineData("", false, true)]
        [InlineData("ABC", false, true)]
        public void ZipCodeIsCheckedOnlyWhereAsked(string zip, bool enabled, bool valid)
        {
            Assert.Equal(valid, new ZipCodeValidator().Validate(new ZipCodeValidation(zip, enabled)).IsValid);
        }

        [Theory]
        [InlineData("member@example.com", true)]
        [InlineData("member.example.com", false)]
        [InlineData("", false)]
        public void EmailMustBeAnAddress(string email, bool valid)
        {
            Assert.Equal(valid, new EmailValidationCollection().Validate(new Email { EmailAddress = email }).IsValid);
        }

        /// <summary>
        /// A null password fails rather than throwing; five letters are too short, while ten pass.
        /// </summary>
        [Theory]
        [InlineData("longenough", true)]
        [InlineData("short", false)]
        [InlineData(null, false)]
        public void PasswordNeedsMinimumLength(string password, bool valid)
        {
            Assert.Equal(valid, new PasswordValidationCollection().Validate(new ValidPassword { Password = password }).IsValid);
        }

        [Fact]
        public void MissingNamePartIsReportedByItsProperty()
        {
            // NameViewModel picks the message to show from the failing property's name.
            var result = new NameValidationCollection().Validate(new Name { FirstName = "Ann", LastName = "" });

            // Only LastName fails: the empty last name is reported, while FirstName "Ann" passes.
            Assert.Equal(new[] { "LastName" }, result.Errors.Select(e => e.PropertyName));
        }
    }
}
