/*
 * Turns an Exchange attendee into a participant descriptor and rejects null; the method is
 * virtual, so a subclass can replace the conversion.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using QuabeLio.Descriptors;

namespace CalteRo
{
    public class AttendeeConverter
    {
        public virtual ParticipantDescriptor ConvertToParticipantDescriptor(Attendee attendee)
        {
            if (attendee == null)
                throw new ArgumentNullException(nameof(attendee));

            return attendee.CreateParticipantDescriptor();
        }
    }
}
