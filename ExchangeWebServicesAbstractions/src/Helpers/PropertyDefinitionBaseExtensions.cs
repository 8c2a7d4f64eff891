using System;
using System.Reflection;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
    /// <summary>
    /// Reads what the EWS managed API keeps to itself about its property definitions.
    /// </summary>
    public static class PropertyDefinitionBaseExtensions
    {
        /// <summary>
        /// The flags of a schema property; the managed API does not make them public.
        /// </summary>
        private static readonly PropertyInfo FlagsProperty =
            typeof(PropertyDefinition).GetProperty("Flags", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Gets a value indicating whether a property definition has all of the specified flags.
        /// Extended property definitions carry no flags, so for them this is false.
        /// </summary>
        /// <param name="propertyDefinition">The property definition.</param>
        /// <param name="flags">The flags to look for.</param>
        public static bool HasFlag(this PropertyDefinitionBase propertyDefinition, PropertyDefinitionFlags flags)
        {
            if (propertyDefinition == null) throw new ArgumentNullException(nameof(propertyDefinition));

            var definition = propertyDefinition as PropertyDefinition;
            if (definition == null) return false;

            var definitionFlags = (PropertyDefinitionFlags)Convert.ToInt32(FlagsProperty.GetValue(definition));
            return (definitionFlags & flags) == flags;
        }
    }
}
