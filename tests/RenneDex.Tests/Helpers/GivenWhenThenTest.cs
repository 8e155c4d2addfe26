using System;

namespace RenneDex.Services.Portability.Test
{
    /// <summary>Base of the Given/When/Then tests: xunit builds one instance a test, so the
    /// constructor runs GivenThat and WhenWorkFlow before the [Fact] checks the outcome.</summary>
    public abstract class GivenWhenThenTest : IDisposable
    {
        protected GivenWhenThenTest()
        {
            GivenThat();
            WhenWorkFlow();
        }

        protected abstract void GivenThat();

        protected abstract void WhenWorkFlow();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
        }
    }
}
