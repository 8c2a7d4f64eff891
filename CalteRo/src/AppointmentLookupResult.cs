/*
 * Records the outcome of looking up one appointment by owner address and id. There are three
 * states, built only through the factory methods: found with an appointment, failed with an
 * exception, or not found with neither. Succeeded depends only on whether an appointment is held,
 * and HasError only on whether an exception is held, so a not-found result reports both as false.
 */
using System;
using ExchangeWebServicesAbstractions;

namespace CalteRo
{
    public class AppointmentLookupResult
    {
        private readonly AppointmentBase _appointment;

        public string AppointmentOwnerEmailAddress { get; private set; }
        public ExchangeAppointmentId Id { get; private set; }

        public bool Succeeded => _appointment != null;
        public bool HasError => Error != null;
        public AppointmentBase Result => _appointment;
        public Exception Error { get; private set; }

        /// <summary>
        /// The constructors are private, so callers must use the factories, each of which rejects a
        /// null owner address or id.
        /// </summary>
        private AppointmentLookupResult(string ownerEmailAddress, ExchangeAppointmentId id)
        {
            AppointmentOwnerEmailAddress = ownerEmailAddress;
            Id = id;
        }

        private AppointmentLookupResult(string ownerEmailAddress, ExchangeAppointmentId id, AppointmentBase appointment)
            : this(ownerEmailAddress, id)
        {
            _appointment = appointment;
        }

        public static AppointmentLookupResult CreateSucceededResult(string ownerEmailAddress, ExchangeAppointmentId id,
            AppointmentBase appointment)
        {
            if (ownerEmailAddress == null)
                throw new ArgumentNullException(nameof(ownerEmailAddress));
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));
            return new AppointmentLookupResult(ownerEmailAddress, id, appointment);
        }

        public static AppointmentLookupResult CreateFailedResult(string ownerEmailAddress, ExchangeAppointmentId id,
            Exception error)
        {
            if (ownerEmailAddress == null)
                throw new ArgumentNullException(nameof(ownerEmailAddress));
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (error == null)
                throw new ArgumentNullException(nameof(error));
            // Error is set after construction and the appointment stays null, so Succeeded is
            // false while HasError is true.
            return new AppointmentLookupResult(ownerEmailAddress, id)
            {
                Error = error
            };
        }

        public static AppointmentLookupResult CreateNotFoundResult(string ownerEmailAddress,
            ExchangeAppointmentId id)
        {
            if (ownerEmailAddress == null)
                throw new ArgumentNullException(nameof(ownerEmailAddress));
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            // Neither appointment nor error is set; only HasError being false tells this apart
            // from a failed lookup.
            return new AppointmentLookupResult(ownerEmailAddress, id);
        }
    }
}
