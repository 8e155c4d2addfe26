using System;
using Xunit;

namespace RenneDex.Services.Portability.Test
{
    /// <summary>Checks that the instances a factory builds behave as a record: two built from the
    /// same input are distinct objects yet equal, with equal hash codes and equal text.</summary>
    public sealed class RecordAndValidationTest<T> : IDisposable where T : class
    {
        private Func<T> _factory;

        public RecordAndValidationTest(Func<T> factory) => _factory = factory;

        public void IsRecord()
        {
            T first = _factory(), second = _factory();
            Assert.NotSame(first, second);
            Assert.Equal(first, second);
            Assert.True(first.Equals(second));
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            Assert.Equal(first.ToString(), second.ToString());
        }

        public void Dispose() => _factory = null;
    }
}
