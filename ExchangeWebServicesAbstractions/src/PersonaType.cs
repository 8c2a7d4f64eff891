/*
 * Five persona kinds, with Unknown first so it is the default zero.
 */
namespace ExchangeWebServicesAbstractions
{
    public enum PersonaType
    {
        Unknown,
        Person,
        DistributionList,
        Room,
        Resource
    }
}
