/*
 * Reads the creation time stored in a global appointment id and builds CleanGlobalObjectId keys
 * from descriptors. It also deep-copies descriptors through a JSON round trip and derives an
 * inferred organizer-side copy from a meeting invitation.
 */
using System;
using ExchangeBookingSyncService;
using Tallerel.Serialization;
using CalteRo.Internal;
using QuabeLio.Descriptors;

// ReSharper disable once CheckNamespace
namespace CalteRo
{
    public static class AppointmentDescriptorExtensions
    {
        public static DateTime? GetCreationTime(this ImmutableAppointmentId appointmentId)
        {
            // Returns null when the global appointment id does not parse, rather than throwing.
            if (GlobalObjectId.TryParse(appointmentId.GlobalAppointmentId, out GlobalObjectId gid))
                return gid.CreationTime;

            return null;
        }

        public static CleanGlobalObjectId GetCleanGlobalObjectId(this AppointmentDescriptor descriptor)
        {
            var cgid = new CleanGlobalObjectId(descriptor.Id.GlobalAppointmentId);
            // The original occurrence start is set only when the id carries one, and it is stored
            // as its UTC time.
            if (descriptor.Id.OriginalOccurrenceStartTime.HasValue)
            {
                cgid.OriginalOccurrenceStartTime = descriptor.Id.OriginalOccurrenceStartTime.Value.UtcTime;
            }

            return cgid;
        }

        /// <summary>
        /// Serializing to JSON and back produces a separate object graph, so edits to the copy,
        /// such as those InferOrganizerAppointment makes, do not reach the source.
        /// </summary>
        public static AppointmentDescriptor Clone(this AppointmentDescriptor descriptor)
            =>
                Serializer.JsonDeserialize<AppointmentDescriptor>(Serializer.JsonSerialize(descriptor));

        public static AppointmentDescriptor InferOrganizerAppointment(this AppointmentDescriptor descriptor)
        {
            // Only meeting invitations can be turned into an organizer appointment; any other
            // descriptor throws ArgumentException.
            if (!descriptor.IsMeetingInvitation)
                throw new ArgumentException("Appointment already is an organizer appointment");
            // Works on a clone so the invitation passed in is left unchanged.
            var organizerAppointment = Clone(descriptor);
            organizerAppointment.IsMeetingInvitation = false;
            organizerAppointment.IsInferred = true;
            organizerAppointment.Definition.SequenceNumber = null; // Explicitly remove the iCalendar/iTIP SEQUENCE number
            if (organizerAppointment.Recurrence?.Exceptions != null)
            {
                organizerAppointment.Recurrence.Exceptions.ForEach(x => x.SequenceNumber = null); // Explicitly remove the iCalendar/iTIP SEQUENCE number
            }

            return organizerAppointment;
        }

        public static string SerializeToJson(this AppointmentDescriptor descriptor)
            => Serializer.JsonSerialize(descriptor, JsonSerializationFormatting.Indented);
    }
}
