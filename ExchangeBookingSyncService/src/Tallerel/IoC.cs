/*
 * Keeps one resolver for the whole process and hands every Resolve call to it; Resolve throws
 * until Initialize has run, a null resolver is refused, and a later Initialize replaces the
 * earlier one.
 */
using System;
using Tallerel.InversionOfControl;

namespace Tallerel
{
    /// <summary>
    /// The process-wide service locator; <see cref="Initialize"/> sets the resolver it asks.
    /// </summary>
    public static class IoC
    {
        private static IDependencyResolver _resolver;

        public static void Initialize(IDependencyResolver resolver)
        {
            _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }

        public static T Resolve<T>()
        {
            if (_resolver == null)
            {
                throw new InvalidOperationException("IoC.Initialize has not been called.");
            }
            return _resolver.Resolve<T>();
        }
    }
}
