using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
    /// <summary>
    /// Provides the extended properties of items and folders that the EWS schemas do not name.
    /// </summary>
    public static class ExtendedProperties
    {
        /// <summary>
        /// The global object id of a meeting without the occurrence date: the same for the
        /// organizer's and the attendees' copies and for every occurrence of a series.
        /// </summary>
        public static readonly ExtendedPropertyDefinition PidLidCleanGlobalObjectId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 0x23, MapiPropertyType.Binary);

        /// <summary>
        /// The time an item or folder was created.
        /// </summary>
        public static readonly ExtendedPropertyDefinition PidTagCreationTime = ExtendedPropertyDefinitionFactory.FromTag(0x30070040);

        /// <summary>
        /// The locations of an appointment as a JSON array, as Exchange Online keeps them; a named
        /// property in the PS_PUBLIC_STRINGS property set.
        /// </summary>
        public static readonly ExtendedPropertyDefinition Locations = new ExtendedPropertyDefinition(new Guid("00020329-0000-0000-C000-000000000046"), "Locations", MapiPropertyType.String);
    }
}
