/*
 * Wraps a sign-up name as a record whose Name is set only by its constructor.
 */
namespace RenneDex.Services.Validators
{
    public record RegistrationNameValidation
    {
        public RegistrationNameValidation(string name) => Name = name;
        public string Name { get; }
    }
}
