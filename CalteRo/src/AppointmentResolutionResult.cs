/*
 * Holds the outcome of resolving one appointment into a descriptor. Success carries the
 * appointment and descriptor, failure carries an exception with or without the appointment, and
 * not-found carries neither. Result returns the descriptor, rethrows the stored exception when
 * there is none, and yields null only for not-found. NotFound also counts an Exchange
 * item-not-found service error as not found.
 */
using System;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using QuabeLio.Descriptors;

namespace CalteRo
{
    public sealed class AppointmentResolutionResult
    {
        private readonly AppointmentDescriptor _result;

        public string AppointmentOwnerEmailAddress { get; }
        public bool Succeeded => _result != null;
        public bool HasError => Error != null;
        public AppointmentBase Appointment { get; }
        /// <summary>
        /// Reading Result on a failed instance throws the stored exception, so check Succeeded or
        /// Error before touching it.
        /// </summary>
        public AppointmentDescriptor Result => _result ?? (Error != null ? throw Error : (AppointmentDescriptor)null);
        public Exception Error { get; private set; }

        /// <summary>
        /// Decided in order: a descriptor gives false; no descriptor and no error gives true;
        /// otherwise true only for a ServiceResponseException with ErrorItemNotFound. For example,
        /// a failed result wrapping a timeout gives false.
        /// </summary>
        public bool NotFound =>
            _result != null ? false :
            !HasError ? true :
            (Error is ServiceResponseException rxError && rxError.ErrorCode == ServiceError.ErrorItemNotFound);

        /// <summary>
        /// The three constructors chain, so each one sets the owner address and the richer ones add
        /// the appointment and then the descriptor.
        /// </summary>
        private AppointmentResolutionResult(string ownerEmailAddress)
        {
            AppointmentOwnerEmailAddress = ownerEmailAddress;
        }

        private AppointmentResolutionResult(string ownerEmailAddress, AppointmentBase appointment) : this(ownerEmailAddress)
        {
            Appointment = appointment;
        }

        private AppointmentResolutionResult(string ownerEmailAddress, AppointmentBase appointment, AppointmentDescriptor result)
            : this(ownerEmailAddress, appointment)
        {
            _result = result;
        }

        public static AppointmentResolutionResult CreateSucceededResult(string ownerEmailAddress, AppointmentBase appointment, AppointmentDescriptor result)
        {
            if (ownerEmailAddress == null)
                throw new ArgumentNullException(nameof(ownerEmailAddress));
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));
            if (result == null)
                throw new ArgumentNullException(nameof(result));

            return new AppointmentResolutionResult(ownerEmailAddress, appointment, result);
        }

        public static AppointmentResolutionResult CreateFailedResult(string ownerEmailAddress, Exception error)
        {
            if (ownerEmailAddress == null)
                throw new ArgumentNullException(nameof(ownerEmailAddress));
            if (error == null)
                throw new ArgumentNullException(nameof(error));

            return new AppointmentResolutionResult(ownerEmailAddress)
            {
                Error = error
            };
        }

        /// <summary>
        /// Keeps the appointment on failure, so callers can still reach the item whose descriptor
        /// could not be built.
        /// </summary>
        public static AppointmentResolutionResult CreateFailedResult(string ownerEmailAddress, AppointmentBase appointment, Exception error)
        {
            if (ownerEmailAddress == null)
                throw new ArgumentNullException(nameof(ownerEmailAddress));
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));
            if (error == null)
                throw new ArgumentNullException(nameof(error));

            return new AppointmentResolutionResult(ownerEmailAddress, appointment)
            {
                Error = error
            };
        }

        /// <summary>
        /// Unlike the other factories, this one does not check the owner address for null.
        /// </summary>
        public static AppointmentResolutionResult CreateNotFoundResult(string ownerEmailAddress)
        {
            return new AppointmentResolutionResult(ownerEmailAddress);
        }
    }
}
