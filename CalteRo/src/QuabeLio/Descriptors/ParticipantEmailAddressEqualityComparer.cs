using System;
using System.Collections.Generic;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Participants are equal when their SMTP address, or the Exchange address when there is no
    /// SMTP address, matches ignoring case. Null participants equal each other.
    /// </summary>
    public class ParticipantEmailAddressEqualityComparer : IEqualityComparer<ParticipantDescriptor>
    {
        public static readonly ParticipantEmailAddressEqualityComparer Instance = new ParticipantEmailAddressEqualityComparer();

        public bool Equals(ParticipantDescriptor x, ParticipantDescriptor y)
        {
            if (x == null || y == null) return x == y;
            return string.Equals(GetAddress(x), GetAddress(y), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(ParticipantDescriptor obj)
        {
            var address = obj == null ? null : GetAddress(obj);
            return address == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(address);
        }

        private static string GetAddress(ParticipantDescriptor participant)
        {
            return participant.SmtpAddress ?? participant.ExchangeAddress;
        }
    }
}
