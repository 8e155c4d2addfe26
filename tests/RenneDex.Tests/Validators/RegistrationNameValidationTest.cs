/*
 * Checks that RegistrationNameValidation behaves as a record: GivenThat sets the name, and
 * WhenWorkFlow gives RecordAndValidationTest a factory that builds instances from it.
 */
using RenneDex.Services.Validators;
using Xunit;

namespace RenneDex.Services.Portability.Test.Validators
{
    public class RegistrationNameValidationTest : GivenWhenThenTest
    {
        RecordAndValidationTest<RegistrationNameValidation> holder;
        string name;
        [Fact]
        public void RegistrationNameValidationIsRecord()
            => holder?.IsRecord();
        protected override void GivenThat()
        {
            name = "Test";
        }
        protected override void WhenWorkFlow()
        {
            // The lambda reads the name field each time it runs, so every instance it builds
            // carries the same name.
            holder = new RecordAndValidationTest<RegistrationNameValidation>(() => new RegistrationNameValidation(name));
        }
        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);
            holder?.Dispose();
            holder = null;
            name = null;
        }

    }
}
