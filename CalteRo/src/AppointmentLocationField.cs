/*
 * Reads an appointment's locations into a list of display-name and email pairs, and writes that
 * list back to an appointment. Get tries three sources in order and stops at the first that yields
 * data: a JSON extended property, then the enhanced location when it carries a postal address URI,
 * then the plain location text split on ';'. Update chooses its target from the service. Exchange
 * Online gets the JSON extended property, and a single location with an email address on Exchange
 * 2013 or later gets the enhanced location. Any other case is joined into the plain text field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Serialization;
using Helpers = ExchangeWebServicesAbstractions.Helpers;

namespace CalteRo
{
    public class AppointmentLocationField
    {
        public static AppointmentLocationField Get(AppointmentBase appointment)
        {
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));

            var result = new AppointmentLocationField();

            // Once the JSON parses, its entries are used as they are and the other two sources are
            // not consulted.
            if (TryGetAdvancedAppointmentLocations(appointment, out var advancedAppointmentLocations))
            {
                result.Locations.AddRange(advancedAppointmentLocations.Select(x => new AppointmentLocationDetails
                {
                    DisplayName = x.DisplayName,
                    EmailAddress = x.LocationUri
                }));

                return result;
            }

            // An enhanced location without a postal address URI is skipped, so a bare display name
            // here falls through to the plain text field.
            if (appointment.TryGetProperty(AppointmentSchema.EnhancedLocation, out EnhancedLocation enhancedLocation) && enhancedLocation?.PersonaPostalAddress?.Uri != null)
            {
                result.Locations.Add(new AppointmentLocationDetails
                {
                    DisplayName = enhancedLocation.DisplayName,
                    EmailAddress = enhancedLocation.PersonaPostalAddress.Uri
                });

                return result;
            }

            if (appointment.TryGetProperty(AppointmentSchema.Location, out string location))
            {
                // A null text becomes empty, which Split turns into one entry with an empty
                // display name rather than none; "Room A; Room B" gives "Room A" and "Room B".
                location = location ?? string.Empty;

                result.Locations.AddRange(location.Split(';').Select(x =>
                    new AppointmentLocationDetails
                    {
                        DisplayName = x.Trim()
                    }));
            }

            // With none of the three properties present, the list comes back empty.
            return result;
        }

        /// <summary>
        /// A mutable list; Update writes whatever it holds at the time of the call.
        /// </summary>
        public List<AppointmentLocationDetails> Locations { get; } = new List<AppointmentLocationDetails>();

        public void Update(AppointmentBase appointment)
        {
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));

            if (appointment.Service.IsExchangeOnline())
            {
                // Every entry is stored with the resource location source, whichever source it was
                // originally read from.
                var advancedLocations = Locations.Select(x => new AdvancedAppointmentLocation
                {
                    LocationSource = LocationSource.Resource.IntValue(),
                    DisplayName = x.DisplayName,
                    LocationUri = x.EmailAddress
                });

                // This is the property TryGetAdvancedAppointmentLocations parses, so a later Get
                // returns these entries first.
                appointment.SetExtendedProperty(Helpers.ExtendedProperties.Locations, advancedLocations.ToJson());
            }
            else if (Locations.Count == 1 && Locations[0].EmailAddress != null && appointment.Service.RequestedServerVersion >= ExchangeVersion.Exchange2013)
            {
                // Reached only with exactly one location that has an email address, on a service
                // requesting Exchange 2013 or later.
                var location = Locations.Single();
                appointment.EnhancedLocation = new EnhancedLocation(location.DisplayName, string.Empty,
                    Helpers.ManagedEwsTypeActivator.CreatePersonaPostalAddress(LocationSource.Resource,
                        location.EmailAddress));
            }
            else
            {
                // Email addresses are lost on this path (a single location without one takes it
                // too), and reading back splits on ';' and trims, so a display name containing ';'
                // comes back as several entries.
                appointment.Location = string.Join("; ", Locations.Select(x => x.DisplayName));
            }
        }

        /// <summary>
        /// Returns false with locations null when the property is absent or its JSON fails to
        /// parse; a parse failure is logged, not thrown.
        /// </summary>
        private static bool TryGetAdvancedAppointmentLocations(AppointmentBase appointment, out AdvancedAppointmentLocation[] locations)
        {
            if (appointment.TryGetProperty(Helpers.ExtendedProperties.Locations, out string json))
            {
                try
                {
                    locations = AdvancedAppointmentLocation.ParseJson(json);

                    return true;
                }
                catch (Exception e)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_770, "Unable to parse value of ExtendedProperty.Locations", e);
                    // continue to next attempt
                }
            }

            locations = null;

            return false;
        }
    }
}
