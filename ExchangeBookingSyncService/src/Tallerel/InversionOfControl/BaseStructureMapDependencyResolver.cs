using StructureMap;

namespace Tallerel.InversionOfControl
{
    /// <summary>
    /// Resolves through StructureMap's global ObjectFactory; the derived class configures it.
    /// </summary>
    public abstract class BaseStructureMapDependencyResolver : IDependencyResolver
    {
        public T Resolve<T>()
        {
            return ObjectFactory.GetInstance<T>();
        }
    }
}
