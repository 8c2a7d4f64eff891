// Stand-in for StructureMap 3's StructureMap.Configuration.DSL.Registry: StructureMap 4 moved the
// registry to StructureMap.Registry, so this name derives from it unchanged.
namespace StructureMap.Configuration.DSL
{
    public class Registry : StructureMap.Registry
    {
    }
}
