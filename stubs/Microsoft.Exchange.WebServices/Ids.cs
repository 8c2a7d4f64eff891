// Stand-in for the EWS Managed API: ids, mailboxes, addresses and attendees.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceId
    {
        protected ServiceId() { }
        protected ServiceId(string uniqueId) { UniqueId = uniqueId; }

        public string UniqueId { get; internal set; }
        public string ChangeKey { get; internal set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as ServiceId;
            return other != null && other.GetType() == GetType() && UniqueId != null && UniqueId == other.UniqueId;
        }

        public override int GetHashCode() => UniqueId == null ? base.GetHashCode() : UniqueId.GetHashCode();

        public override string ToString() => UniqueId ?? string.Empty;
    }

    public class ItemId : ServiceId
    {
        public ItemId(string uniqueId) : base(uniqueId) { }
    }

    public class FolderId : ServiceId
    {
        public FolderId(string uniqueId) : base(uniqueId) { }
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) : this(folderName) { Mailbox = mailbox; }

        public WellKnownFolderName? FolderName { get; }
        public Mailbox Mailbox { get; }

        public override bool Equals(object obj)
        {
            var other = obj as FolderId;
            if (other == null || FolderName == null) return base.Equals(obj);
            return FolderName == other.FolderName && Equals(Mailbox, other.Mailbox);
        }

        public override int GetHashCode() => FolderName == null ? base.GetHashCode() : FolderName.GetHashCode() ^ (Mailbox?.GetHashCode() ?? 0);

        public override string ToString() => FolderName == null ? base.ToString() : Mailbox == null ? FolderName.ToString() : FolderName + " (" + Mailbox + ")";
    }

    public class ConversationId : ServiceId
    {
        public ConversationId(string uniqueId) : base(uniqueId) { }
    }

    public class Mailbox
    {
        public Mailbox() { }
        public Mailbox(string smtpAddress) { Address = smtpAddress; }

        public string Address { get; set; }
        public string RoutingType { get; set; }

        public static implicit operator Mailbox(string smtpAddress) => new Mailbox(smtpAddress);

        public override bool Equals(object obj)
        {
            var other = obj as Mailbox;
            return other != null && string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase) && RoutingType == other.RoutingType;
        }

        public override int GetHashCode() => Address == null ? 0 : Address.ToLowerInvariant().GetHashCode();

        public override string ToString() => Address ?? string.Empty;
    }

    public class EmailAddress
    {
        public EmailAddress() { }
        public EmailAddress(string smtpAddress) { Address = smtpAddress; }
        public EmailAddress(string name, string smtpAddress) { Name = name; Address = smtpAddress; }
        public EmailAddress(string name, string address, string routingType) : this(name, address) { RoutingType = routingType; }

        public string Name { get; set; }
        public string Address { get; set; }
        public string RoutingType { get; set; }
        public MailboxType? MailboxType { get; set; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Address ?? string.Empty : Name + " <" + Address + ">";
    }

    public class Attendee : EmailAddress
    {
        public Attendee() { }
        public Attendee(string smtpAddress) : base(smtpAddress) { }
        public Attendee(EmailAddress mailbox) : base(mailbox.Name, mailbox.Address, mailbox.RoutingType)
        {
            MailboxType = mailbox.MailboxType;
        }

        public MeetingResponseType? ResponseType { get; set; }
    }

    public class EmailAddressCollection : Collection<EmailAddress>
    {
        public EmailAddressCollection() { }
        public EmailAddressCollection(IList<EmailAddress> addresses) : base(addresses) { }
    }

    /// <summary>
    /// Unlike the EWS class, which derives from its own property-collection type and offers Add
    /// overloads that take an SMTP address, this stub is a plain Collection&lt;Attendee&gt;, so
    /// callers can only add Attendee objects.
    /// </summary>
    public class AttendeeCollection : Collection<Attendee>
    {
        public AttendeeCollection() { }
        public AttendeeCollection(IList<Attendee> attendees) : base(attendees) { }
    }

    public abstract class AlternateIdBase
    {
        protected AlternateIdBase() { }
        protected AlternateIdBase(IdFormat format) { Format = format; }

        public IdFormat Format { get; set; }
    }

    public class AlternateId : AlternateIdBase
    {
        public AlternateId() { }
        public AlternateId(IdFormat format, string id, string mailbox) : base(format)
        {
            UniqueId = id;
            Mailbox = mailbox;
        }

        public string UniqueId { get; set; }
        public string Mailbox { get; set; }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId() { }
        public ImpersonatedUserId(ConnectingIdType idType, string id) { IdType = idType; Id = id; }

        public ConnectingIdType IdType { get; set; }
        public string Id { get; set; }

        public override string ToString() => IdType + ":" + Id;
    }

    public class UserId
    {
        public UserId() { }
        public UserId(string primarySmtpAddress) { PrimarySmtpAddress = primarySmtpAddress; }

        public string PrimarySmtpAddress { get; set; }
        public string DisplayName { get; set; }
    }
}
