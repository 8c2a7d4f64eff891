/*
 * Describes one mapping from an EWS item id to a CleanGlobalObjectId within a mailbox, with a
 * deleted flag, and compares entries by value.
 */
using System;

namespace CalteRo
{
	public class ExchangeAppointmentIdMapEntry : IEquatable<ExchangeAppointmentIdMapEntry>
	{
		public string EwsId { get; set; }
		public CleanGlobalObjectId CleanGlobalObjectId { get; set; }

		public string MailboxSmtpAddress { get; set; }

		public bool IsDeleted { get; set; }

		/// <summary>
		/// Hashes only EwsId; because Equals also requires equal EwsId values, equal entries always
		/// share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return EwsId.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var other = obj as ExchangeAppointmentIdMapEntry;
			return Equals(other);
		}

		public bool Equals(ExchangeAppointmentIdMapEntry other)
		{
			if(other == null)
				return false;

			return EwsId == other.EwsId
				&& CleanGlobalObjectId.Id == other.CleanGlobalObjectId.Id
				&& CleanGlobalObjectId.OriginalOccurrenceStartTime == other.CleanGlobalObjectId.OriginalOccurrenceStartTime
				&& MailboxSmtpAddress == other.MailboxSmtpAddress
				&& IsDeleted == other.IsDeleted;
		}
	}
}
