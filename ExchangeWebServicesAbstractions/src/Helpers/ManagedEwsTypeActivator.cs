/*
 * Creates a PersonaPostalAddress that carries only a location source and a URI. Reflection handles
 * for five non-public fields are looked up once, when the class is first used. The factory method
 * calls the public constructor with nulls and zeros, then writes null into those five fields
 * through reflection.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Reflection;

namespace ExchangeWebServicesAbstractions.Helpers
{
    public static class ManagedEwsTypeActivator
    {
        /// <summary>
        /// These lookups depend on the exact non-public field names in the EWS assembly; GetField
        /// returns null when a name is not found.
        /// </summary>
        private static readonly FieldInfo PersonaPostalAddressLatitudeField =
            typeof(PersonaPostalAddress).GetField(
                "latitude",
                BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly FieldInfo PersonaPostalAddressLongitudeField =
            typeof(PersonaPostalAddress).GetField(
                "longitude",
                BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly FieldInfo PersonaPostalAddressAccuracyField =
            typeof(PersonaPostalAddress).GetField(
                "accuracy",
                BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly FieldInfo PersonaPostalAddressAltitudeField =
            typeof(PersonaPostalAddress).GetField(
                "altitude",
                BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly FieldInfo PersonaPostalAddressAltitudeAccuracyField =
            typeof(PersonaPostalAddress).GetField(
                "altitudeAccuracy",
                BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Creates PersonaPostalAddress
        /// </summary>
        /// <param name="locationSource">location source</param>
        /// <param name="locationUri">location uri</param>
        /// <returns>PersonaPostalAddress</returns>
        public static PersonaPostalAddress CreatePersonaPostalAddress(
            LocationSource locationSource,
            string locationUri)
        {
            // This check runs first, so no address object is built for a null URI.
            if (locationUri == null)
            {
                throw new ArgumentNullException("locationUri");
            }

            // Nulls and zeros fill every argument except the location source and the URI.
            PersonaPostalAddress address = new PersonaPostalAddress(
                null,
                null,
                null,
                null,
                null,
                null,
                locationSource,
                locationUri,
                null,
                0,
                0,
                0,
                0,
                0);

            // These writes must run after construction, because they overwrite on this instance
            // whatever the constructor stored in the latitude and longitude fields.
            PersonaPostalAddressLatitudeField.SetValue(address, null);
            PersonaPostalAddressLongitudeField.SetValue(address, null);

            PersonaPostalAddressAccuracyField.SetValue(address, null);

            PersonaPostalAddressAltitudeField.SetValue(address, null);

            PersonaPostalAddressAltitudeAccuracyField.SetValue(address, null);

            return address;
        }
    }
}
