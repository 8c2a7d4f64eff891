// Stand-in for StructureMap 3's static ObjectFactory facade (StructureMap 4.6.1, the version served
// here, no longer has it): one process-wide StructureMap 4 Container, with only the members the code calls.
using System;

namespace StructureMap
{
    public static class ObjectFactory
    {
        private static IContainer _container = new Container();

        /// <summary>Replaces the global container with one built from <paramref name="action"/>.</summary>
        public static void Initialize(Action<ConfigurationExpression> action)
        {
            var previous = _container;
            _container = new Container(action);
            previous.Dispose();
        }

        public static T GetInstance<T>()
        {
            return _container.GetInstance<T>();
        }
    }
}
