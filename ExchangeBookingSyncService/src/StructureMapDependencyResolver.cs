/*
 * Constructing the resolver sets up the global StructureMap ObjectFactory, mapping
 * IStoragePathProvider to EwsStoragePathProvider.
 */
using Tallerel.InversionOfControl;
using StructureMap;

namespace ExchangeBookingSyncService
{
	public class StructureMapDependencyResolver : BaseStructureMapDependencyResolver
	{
		public StructureMapDependencyResolver()
		{
			ObjectFactory.Initialize(init => init.AddRegistry(new TallerelRegistry()));
		}

		class TallerelRegistry : StructureMap.Configuration.DSL.Registry
		{
			public TallerelRegistry()
			{
				For<CalteRo.IStoragePathProvider>().Use<Ews.EwsStoragePathProvider>();
			}
		}
	}
}
