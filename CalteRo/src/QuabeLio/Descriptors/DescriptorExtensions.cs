using System;
using System.Collections.Generic;
using System.Linq;

namespace QuabeLio.Descriptors
{
    public static class DescriptorExtensions
    {
        /// <summary>
        /// True when a participant has the address as SMTP or Exchange address, ignoring case.
        /// </summary>
        public static bool IsInvited(this IEnumerable<ParticipantDescriptor> participants, string address)
        {
            return participants.Any(x => x != null
                && (string.Equals(x.SmtpAddress, address, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.ExchangeAddress, address, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// True when both hold the same participants by address, in any order; response types are
        /// not compared.
        /// </summary>
        public static bool AreSameParticipantsAs(this IEnumerable<ParticipantDescriptor> participants, ParticipantDescriptor[] others)
        {
            var set = new HashSet<ParticipantDescriptor>(participants, ParticipantEmailAddressEqualityComparer.Instance);
            return set.SetEquals(others);
        }
    }
}
