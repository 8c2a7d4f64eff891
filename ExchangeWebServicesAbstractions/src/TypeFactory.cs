using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Creates instances through constructors that need not be public, e.g. those of the EWS
    /// managed API's exceptions and event arguments.
    /// </summary>
    public static class TypeFactory
    {
        /// <summary>
        /// Creates a <typeparamref name="T"/> through the constructor, public or not, that accepts the arguments.
        /// </summary>
        /// <param name="args">The constructor arguments.</param>
        public static T CreateInstance<T>(params object[] args)
        {
            return (T)CreateInstance(typeof(T), args);
        }

        /// <summary>
        /// Creates an instance of a type through the constructor, public or not, that accepts the
        /// arguments. An exception thrown by the constructor is rethrown as it is.
        /// </summary>
        /// <param name="type">The type to create.</param>
        /// <param name="args">The constructor arguments.</param>
        public static object CreateInstance(Type type, params object[] args)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            try
            {
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
