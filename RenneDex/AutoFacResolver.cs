/*
 * Keeps the built container in a static field so any code can resolve types once Init has run.
 */
using Autofac;

namespace RenneDex
{
    public static class AutoFacResolver
    {
        static IContainer Container;

        public static void Init(IContainer container)
        {
            Container = container;
        }
        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }
    }
}
