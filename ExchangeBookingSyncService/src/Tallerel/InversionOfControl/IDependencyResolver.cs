/*
 * Hands out an instance of a requested type from a container.
 */
namespace Tallerel.InversionOfControl
{
    public interface IDependencyResolver
    {
        T Resolve<T>();
    }
}
