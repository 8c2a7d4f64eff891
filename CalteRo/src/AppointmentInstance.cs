/*
 * Wraps one appointment's data and models it as a single appointment, a recurrence master or an
 * occurrence, with occurrence instances pointing at the instance that built them. State that
 * belongs to the whole series (exceptions, expanded occurrences, invitee resolvers) lives on the
 * parentless instance, and occurrence instances forward those calls through their parent. Create
 * is the entry point from a descriptor, and the private constructor then builds occurrence
 * instances that refer back to it. A resolver for an address must be registered with
 * AddInviteeAppointmentResolver before GetParticipantAppointmentPeriod can answer for that
 * invitee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Utils;
using QuabeLio.Descriptors;
using SyreTor;
using SyreTor.Outlook;

namespace CalteRo
{
    public class AppointmentInstance : IAppointmentData
    {
        /// <summary>
        /// Holds the descriptor for masters and single appointments, and the occurrence descriptor
        /// for occurrence instances.
        /// </summary>
        private readonly IAppointmentData _appointment;
        /// <summary>
        /// This is null for a master or single appointment. For an occurrence instance it is the
        /// instance whose series state it forwards to.
        /// </summary>
        private readonly AppointmentInstance _parent;
        /// <summary>
        /// Filled in the constructor from the recurrence's exception list, and only on an instance
        /// that has no parent.
        /// </summary>
        private readonly List<AppointmentOccurrenceInstance> _occurenceExceptions = new List<AppointmentOccurrenceInstance>();
        /// <summary>
        /// Built on first use. For infinite recurrences it is a default Lazy, whose Value is an
        /// empty list from List's parameterless constructor, so no occurrences are generated.
        /// </summary>
        private readonly Lazy<List<AppointmentOccurrenceInstance>> _occurences;
        /// <summary>
        /// Keys ignore case, so addresses that differ only in case share one resolver. Each
        /// resolver receives an original occurrence start in UTC, which may be null.
        /// </summary>
        private readonly Dictionary<string, Func<DateTime?, AppointmentInstance>> _inviteeAppointmentResolvers =
            new Dictionary<string, Func<DateTime?, AppointmentInstance>>(StringComparer.OrdinalIgnoreCase);

        public ImmutableAppointmentId Id { get; private set; }

        /// <summary>
        /// Throws InvalidOperationException when the entry id is missing or is not Base64;
        /// TryGetEwsItemId tests this without throwing.
        /// </summary>
        public ItemId EwsItemId
        {
            get
            {
                ItemId itemId;
                if (!TryGetEwsItemId(out itemId))
                {
                    throw new InvalidOperationException("The EntryId of this instance does not represent an Ews ItemId");
                }
                return itemId;
            }
        }

        public AppointmentInstance Master { get { return _parent ?? this; } }
        public string ParentEntryId { get; private set; }

        public ParticipantDescriptor Organizer { get; private set; }
        public DateTime? CreationTime { get { return Id.GetCreationTime(); } }

        public string Subject { get { return _appointment.Subject; } }
        public DateTimeRangeWithZone Period { get { return _appointment.Period; } }
        public bool IsPublic { get { return _appointment.IsPublic; } }
        /// <summary>
        /// Never null, because a missing participant list becomes an empty array.
        /// </summary>
        public ParticipantDescriptor[] Participants { get { return _appointment.Participants ?? new ParticipantDescriptor[0]; } }
        public bool IsDeleted { get { return _appointment.IsDeleted; } }
        public int? SequenceNumber
        {
            get
            {
                // The instance's own sequence number wins, and the parent's is the fallback.
                // Example: parent 3 with own null gives 3, while own 5 gives 5.
                var seqNumber = default(int?);
                if (_parent != null) seqNumber = _parent.SequenceNumber;
                var rawSeq = _appointment.SequenceNumber;
                return rawSeq ?? seqNumber;
            }
        }
                
        public bool IsMeetingInvitation { get; private set; }
        public bool IsRecurrenceMaster { get; private set; }
        public bool IsRecurring { get; private set; }
        public bool IsOccurrence { get; private set; }
        public bool IsOccurrenceException { get; private set; }
        public bool IsInfiniteRecurrence { get; private set; }
        /// <summary>
        /// An invitation that is not recurring but whose id still carries an original occurrence
        /// start time; GetKindString labels it "Orphan".
        /// </summary>
        public bool IsOrphan { get { return IsMeetingInvitation && !IsRecurring && Id.OriginalOccurrenceStartTime.HasValue; } }
        /// <summary>
        /// Occurrences take the flag from their parent. A parentless instance is only built from an
        /// AppointmentDescriptor, so the cast holds there.
        /// </summary>
        public bool IsInferred
        {
            get
            {
                if (_parent != null) return _parent.IsInferred;
                return ((AppointmentDescriptor)_appointment).IsInferred;
            }
        }

        public int? MasterSequenceNumber { get { return _parent == null ? SequenceNumber : _parent.SequenceNumber; } }
        /// <summary>
        /// Returns the highest sequence number in the series: the master's, raised by any
        /// exception's number for finite recurrences. Example: master 2 with exceptions 4 and null
        /// gives 4, because Max skips nulls. Infinite or non-recurring appointments return the
        /// master's number unchanged.
        /// </summary>
        public int? GetMaxSequenceNumber()
        {
            var seqNumber = MasterSequenceNumber;

            if (IsRecurring && !IsInfiniteRecurrence)
            {
                var occurenceExceptions = _occurenceExceptions;
                // Occurrence instances hold no exceptions of their own, so the master's list is
                // read.
                if (_parent != null) occurenceExceptions = _parent._occurenceExceptions;

                if (occurenceExceptions.Count > 0)
                {
                    var maxOccurrenceSeqNumber = occurenceExceptions.Max(x => x.SequenceNumber);

                    // Max over int? is null only when no exception has a number, and then the
                    // master value is kept.
                    if (maxOccurrenceSeqNumber.HasValue)
                    {
                        if (!seqNumber.HasValue) return maxOccurrenceSeqNumber;
                        return Math.Max(maxOccurrenceSeqNumber.Value, seqNumber.Value);
                    }
                }
            }

            return seqNumber;
        }

        /// <summary>
        /// Returns a fresh array copied from the master's list, so callers cannot change the stored
        /// list.
        /// </summary>
        public AppointmentOccurrenceInstance[] OccurrenceExceptions
        {
            get
            {
                return _parent == null ? _occurenceExceptions.ToArray() : _parent.OccurrenceExceptions;
            }
        }
        public AppointmentOccurrenceInstance[] ModifiedOccurrences
        {
            get { return OccurrenceExceptions.Where(x => !x.IsDeleted).ToArray(); }
        }
        public AppointmentOccurrenceInstance[] DeletedOccurrences
        {
            get { return OccurrenceExceptions.Where(x => x.IsDeleted).ToArray(); }
        }
        /// <summary>
        /// Expands the master's recurrence on the first call and caches it. Later calls, including
        /// calls made from occurrences, reuse that list.
        /// </summary>
        public AppointmentOccurrenceInstance[] GetOccurrenceInstances()
        {
            return _parent == null ? _occurences.Value.ToArray() : _parent.GetOccurrenceInstances();
        }
        /// <summary>
        /// Compares against each occurrence's original start in UTC. Returns null when none
        /// matches, and SingleOrDefault throws if two match.
        /// </summary>
        public AppointmentOccurrenceInstance GetOccurrenceInstance(DateTime originalStartTimeUtc)
        {
            if (originalStartTimeUtc.Kind != DateTimeKind.Utc)
                throw new ArgumentOutOfRangeException("originalStartTimeUtc", "Does not represent a DateTime in UTC. Its Kind property MUST be Utc.");

            return GetOccurrenceInstances().SingleOrDefault(x => x.OriginalStartTime.UtcTime == originalStartTimeUtc);
        }
        /// <summary>
        /// Always expands from the master. A non-recurring appointment yields itself, a finite
        /// series yields every generated occurrence, and an infinite series throws.
        /// </summary>
        public IEnumerable<AppointmentInstance> Expand()
        {
            if (_parent == null)
            {
                var occurrences = new List<AppointmentInstance>();
                if (IsRecurring)
                {
                    if (IsInfiniteRecurrence)
                        throw new InvalidOperationException("Cannot create an infinite meeting recurrence");

                    occurrences.AddRange(GetOccurrenceInstances());
                }
                else
                {
                    occurrences.Add(this);
                }

                return occurrences;
            }

            return _parent.Expand();
        }

        /// <summary>
        /// Decodes the Base64 entry id into an EWS id. For occurrences the id is rebuilt with the
        /// original start in UTC, so it names the occurrence rather than the series. Returns false
        /// with a null id when the entry id is absent or is not Base64.
        /// </summary>
        public bool TryGetEwsItemId(out ItemId itemId)
        {
            byte[] binary;

            if (Id.EntryId == null || !ByteUtils.TryConvertFromBase64String(Id.EntryId, out binary))
            {
                itemId = null;
                return false;
            }

            var ewsId = EwsId.Parse(binary);
            if (IsOccurrence)
            {
                ewsId = new EwsId(ewsId.MailboxGuid, ewsId.EntryId, Id.OriginalOccurrenceStartTimeUtc);
            }

            itemId = new ItemId(ewsId.ToString());
            return true;
        }

        /// <summary>
        /// For an occurrence descriptor of a finite series, the occurrence is checked against its
        /// recurrence pattern and wrapped as an occurrence instance whose parent is built from a
        /// standalone copy. Anything else, including occurrences of infinite series, becomes a
        /// plain instance.
        /// </summary>
        public static AppointmentInstance Create(AppointmentDescriptor appointment)
        {
            if (appointment == null) throw new ArgumentNullException("appointment");

            if (appointment.IsOccurrence)
            {
                var origStartTime = appointment.Id.OriginalOccurrenceStartTime;
                if (!origStartTime.HasValue)
                    throw new ArgumentException("Appointment describes an occurrence in recurring meeting, but it doesn't have an original occurrence start time", "appointment");

                // An infinite series cannot be enumerated to verify the occurrence, so it skips
                // this branch.
                if (!appointment.Recurrence.IsInfiniteRecurrence)
                {
                    // Null here means the original start is not part of the pattern.
                    // SingleOrDefault throws if two generated occurrences share that start.
                    var occurrence = appointment.GetOccurrences().SingleOrDefault(x => x.OriginalStartTime == origStartTime);
                    if (occurrence == null)
                        throw new ArgumentException("Appointment occurrence doesn't match the specified recurrence pattern");

                    // we create a mutated copy of the appointment that is no longer an occurence, but a single appointment
                    var alteredAppointment = appointment.Clone();
                    // The copy is made to look like a non-occurrence before it becomes the parent,
                    // and the occurrence's id is then derived from the copy.
                    alteredAppointment.Id.OriginalOccurrenceStartTime = null;
                    alteredAppointment.IsOccurrence = false;
                    alteredAppointment.IsDeleted = false; // this is to prevent EWS from disregarding this occurrence instance
                    return new AppointmentOccurrenceInstance(new AppointmentInstance(alteredAppointment),
                            (ImmutableAppointmentId) occurrence.GetAppointmentId(alteredAppointment), occurrence);
                }
            }

            return new AppointmentInstance(appointment);
        }

        /// <summary>
        /// Builds a master or single instance from a descriptor and eagerly wraps each recurrence
        /// exception as an occurrence instance that points back here.
        /// </summary>
        private AppointmentInstance(AppointmentDescriptor appointment)
            : this((ImmutableAppointmentId)appointment.Id, appointment.Owner, appointment)
        {
            IsMeetingInvitation = appointment.IsMeetingInvitation;
            IsRecurring = appointment.IsRecurring;
            IsOccurrence = appointment.IsOccurrence;
            // An occurrence descriptor that reaches this constructor, from an infinite series, is
            // recurring but is not a master.
            IsRecurrenceMaster = IsRecurring && !IsOccurrence;
            IsInfiniteRecurrence = appointment.Recurrence != null && appointment.Recurrence.IsInfiniteRecurrence;

            // Exceptions are wrapped up front, while regular occurrences are generated lazily
            // below.
            if (appointment.Recurrence != null && appointment.Recurrence.Exceptions != null && appointment.Recurrence.Exceptions.Length != 0)
            {
                _occurenceExceptions.AddRange(
                    appointment.Recurrence.Exceptions.Select(x => new AppointmentOccurrenceInstance(this, (ImmutableAppointmentId) x.GetAppointmentId(appointment), x)));
            }

            // The closure captures the descriptor, so occurrences are generated only when
            // GetOccurrenceInstances first needs them.
            if (!IsInfiniteRecurrence)
            {
                _occurences = new Lazy<List<AppointmentOccurrenceInstance>>(() => appointment.GetOccurrences().Select(
                    x => new AppointmentOccurrenceInstance(this, (ImmutableAppointmentId) x.GetAppointmentId(appointment), x)).ToList());
            }
            else
            {
                _occurences = new Lazy<List<AppointmentOccurrenceInstance>>();
            }

            ParentEntryId = appointment.ParentEntryId;
        }
        /// <summary>
        /// Occurrence instances share the parent's organizer, invitation flag, infinite flag and
        /// parent entry id, and they are always recurring, non-master occurrences.
        /// </summary>
        internal AppointmentInstance(AppointmentInstance parent,
            ImmutableAppointmentId occurrenceAppointmentId,
            AppointmentOccurrenceDescriptor occurrence)
            : this(occurrenceAppointmentId, parent.Organizer, occurrence)
        {
            if (parent == null) throw new ArgumentNullException("parent");
            if (occurrenceAppointmentId == null) throw new ArgumentNullException("occurrenceAppointmentId");
            if (occurrence == null) throw new ArgumentNullException("occurrence");

            _parent = parent;
            IsMeetingInvitation = _parent.IsMeetingInvitation;
            IsRecurring = true;
            IsOccurrence = true;
            IsOccurrenceException = occurrence.IsException;
            IsRecurrenceMaster = false;
            IsInfiniteRecurrence = _parent.IsInfiniteRecurrence;
            ParentEntryId = _parent.ParentEntryId;
        }

        /// <summary>
        /// Common constructor: every instance needs an id, an organizer and appointment data.
        /// </summary>
        private AppointmentInstance(ImmutableAppointmentId appointmentId, ParticipantDescriptor organizer, IAppointmentData appointment)
        {
            if (appointmentId == null) throw new ArgumentNullException("appointmentId");
            if (organizer == null) throw new ArgumentNullException("organizer");
            if (appointment == null) throw new ArgumentNullException("appointment");

            Id = appointmentId;
            Organizer = organizer;
            _appointment = appointment;
        }

        /// <summary>
        /// Resolvers are stored only on the master, so one registered through an occurrence serves
        /// the whole series. Registering the same address again replaces the old resolver.
        /// Invitations reject registration, because only the organizer's copy looks up invitees.
        /// </summary>
        public void AddInviteeAppointmentResolver(string addresss, Func<DateTime?, AppointmentInstance> resolver)
        {
            if (addresss == null) throw new ArgumentNullException("addresss");
            if (resolver == null) throw new ArgumentNullException("resolver");
            if (_parent != null) _parent.AddInviteeAppointmentResolver(addresss, resolver);
            else
            {
                if (IsMeetingInvitation)
                    throw new InvalidOperationException("Resolvers can only be added to organizer appointment. This appointment is a meeting invitation");
                _inviteeAppointmentResolvers[addresss] = resolver;
            }
        }

        /// <summary>
        /// Asks the wrapped data for the id it has within the given descriptor, and rejects the
        /// descriptor if that id differs from this instance's Id.
        /// </summary>
        public AppointmentId GetAppointmentId(AppointmentDescriptor descriptor)
        {
            var appointmentId = (ImmutableAppointmentId)_appointment.GetAppointmentId(descriptor);
            if (appointmentId != Id)
                throw new ArgumentException("This appointment instance does belong to the provided argument", "descriptor");

            return (AppointmentId)appointmentId;
        }

        /// <summary>
        /// The SMTP address is preferred, and the Exchange address is used only when SMTP is null;
        /// the lookup then runs through the address-based overload.
        /// </summary>
        public DateTimeRangeWithZone GetParticipantAppointmentPeriod(ParticipantDescriptor participant)
        {
            if (participant == null) throw new ArgumentNullException("participant");
            if (participant.SmtpAddress == null && participant.ExchangeAddress == null)
                throw new ArgumentException("Participant is not identifiable, as it has neither an SMTP address nor a distinguished name");

            return GetParticipantAppointmentPeriod(participant.SmtpAddress ?? participant.ExchangeAddress);
        }

        /// <summary>
        /// Works out the period an invitee actually holds, checking in order. Without a resolver,
        /// or on a recurrence master, it throws. An uninvited participant gets the organizer's
        /// Period and a decliner gets null. A participant without a calendar, or whose mailbox EWS
        /// reports invalid, gets Period only if accepted. Otherwise the invitee's own appointment
        /// is resolved and its Period is returned.
        /// </summary>
        private DateTimeRangeWithZone GetParticipantAppointmentPeriod(string participantAddress)
        {
            if (participantAddress == null) throw new ArgumentNullException("participantAddress");

            Func<DateTime?, AppointmentInstance> inviteeResolver;
            if (!TryGetInviteeAppointmentResolver(participantAddress, out inviteeResolver))
            {
                var message = "Can only obtain invitee appointment info for resolvable participants. Use AddInviteeAppointmentResolver before invoking this method";
                Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeAppointmentResolver, message);
                throw new InvalidOperationException("Can only obtain invitee appointment info for resolvable participants. Use AddInviteeAppointmentResolver before invoking this method.");
            }

            if (IsRecurrenceMaster)
            {
                var message = "An attempt was made to lookup invitee appointment info on a RecurrenceMaster. This method is only applicable to non-recurring appointments or recurrence instances";
                Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeIsRecurrenceMaster, message);
                throw new InvalidOperationException("An attempt was made to lookup invitee appointment info on a RecurrenceMaster. This method is only applicable to non-recurring appointments or recurrence instances");
            }

            // Throws when the address matches no participant.
            var participant = GetParticipantByAddress(participantAddress);
            if (!participant.InvitationHasBeenSent)
            {
                Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeInvitationNotSent, "GetParticipantAppointmentPeriod invitation has not been sent",
                    new { Period = Period?.ToString(), ParticipantAddress = participantAddress });
                return Period;
            }
            if (participant.ResponseType == ParticipantResponseType.Declined)
            {
                Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeInvitationDeclined, "GetParticipantAppointmentPeriod invitation has been declined",
                    new { Period = Period?.ToString() });
                return null;
            }

            if (ExchangeContext.IsCalendarNonExisting(participantAddress))
            {
                Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeCalendarNonExisting, "GetParticipantAppointmentPeriod calendar is non existing",
                    new { Period = participant.ResponseType == ParticipantResponseType.Accepted ? Period?.ToString() : null });
                return participant.ResponseType == ParticipantResponseType.Accepted ? Period : null;
            }

            try
            {
                // Passes this instance's original occurrence start in UTC, so the resolver is
                // asked for that specific occurrence.
                var inviteeAppointment = inviteeResolver(Id.OriginalOccurrenceStartTimeUtc);
                // A missing or deleted invitee copy counts as no time held, unless the response is
                // Unknown. An Accepted participant is only logged here and still gets null.
                if (inviteeAppointment == null || inviteeAppointment.IsDeleted)
                {
                    if (participant.ResponseType == ParticipantResponseType.Accepted)
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_194, participantAddress + ": Has accepted an inivitation, but its own appointment no longer exists for: " + this.ToString());
                    }
                    else if (participant.ResponseType == ParticipantResponseType.Unknown)
                    {
                        // HACK: Somehow, responses are not always updated in EWS. So unless, we know someone's declined,
                        // treat empty invitee appointment as valid, so that we don't free up team's resources
                        var message = "GetParticipantAppointmentPeriod invitee appointment could not be found and response type unknown, assuming this will exist";
                        Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeUnknownResponseType, message, new
                        {
                            Period = Period?.ToString(),
                            ParticipantAddress = participantAddress,
                            Id.OriginalOccurrenceStartTimeUtc,
                            InviteeAppointment = inviteeAppointment?.ToString()
                        });
                        return Period;
                    }
                    else
                    {
                        var message = "GetParticipantAppointmentPeriod invitee appointment could not be found";
                        Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeInviteeAppointmentNotFound, message, new
                        {
                            ParticipantAddress = participantAddress,
                            Id.OriginalOccurrenceStartTimeUtc,
                            InviteeAppointment = inviteeAppointment?.ToString()
                        });
                    }
                    return null;
                }

                Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeInviteeAppointmentFound, "GetParticipantAppointmentPeriod invitee appointment found", new
                {
                    Period = inviteeAppointment.Period?.ToString(),
                    Id.OriginalOccurrenceStartTimeUtc,
                    InviteeAppointment = inviteeAppointment.ToString()
                });
                return inviteeAppointment.Period;
            }
            catch (ServiceResponseException ex)
            {
                // Only an invalid mailbox is mapped to a result; any other EWS error is logged and
                // rethrown unchanged.
                if (ex.ErrorCode == ServiceError.ErrorInvalidMailbox)
                {
                    // handling EWS error to indicate that particular user doesn't have any calendar
                    Log.Info(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeMailboxNonExisting, "GetParticipantAppointmentPeriod Mailbox is non existing", new
                    {
                        Period = participant.ResponseType == ParticipantResponseType.Accepted ? Period?.ToString() : null
                    });
                    return participant.ResponseType == ParticipantResponseType.Accepted ? Period : null;
                }
                Log.Error(ExchangeSyncServiceEvents.ParticipantAppointmentPeriodAddInviteeErrorOccurred, "GetParticipantAppointmentPeriod Mailbox exists but some error happened", ex);
                throw;
            }
        }

        /// <summary>
        /// Matches either the SMTP or the Exchange address, ignoring case. When several
        /// participants match, one whose invitation has not been sent is preferred, and otherwise
        /// the first.
        /// </summary>
        private ParticipantDescriptor GetParticipantByAddress(string address)
        {
            var participants = Participants?.Where(x => address.Equals(x.SmtpAddress, StringComparison.OrdinalIgnoreCase)
                                || address.Equals(x.ExchangeAddress, StringComparison.OrdinalIgnoreCase)).ToList() ?? Enumerable.Empty<ParticipantDescriptor>().ToList();
            if (participants.Count == 0) throw new InvalidOperationException("No such participant: " + address);
            // This could especially be the case for a meeting occurrence (valid & faulty invitees - one without invitation sent, the other does have its invitation responded).
            // Occurrences of one instance of a recurring meeting SHOULD have the same participants. This should be addressed on DB level.
            if (participants.Count > 1) return participants.FirstOrDefault(x => !x.InvitationHasBeenSent) ?? participants.First();
            return participants.Single();
        }

        /// <summary>
        /// Lookups always go to the master's dictionary, where AddInviteeAppointmentResolver stores
        /// them.
        /// </summary>
        private bool TryGetInviteeAppointmentResolver(string address, out Func<DateTime?, AppointmentInstance> resolver)
        {
            if (_parent != null) return _parent.TryGetInviteeAppointmentResolver(address, out resolver);
            return _inviteeAppointmentResolvers.TryGetValue(address, out resolver);
        }

        public string GetKindString()
        {
            // Example: an occurrence that is recurring, an exception and deleted gives
            // "DeletedOccurrence", while a non-recurring invitation with an original start gives
            // "Orphan".
            var kindString = !IsRecurring ? (!IsOrphan ? "Single" : "Orphan") : (!IsOccurrence ? "RecurrenceMaster" : (IsOccurrenceException ? (IsDeleted ? "DeletedOccurrence" : "ModifiedOccurrence") : "Occurrence"));
            if (IsInferred) kindString += " (inferred)";
            return kindString;
        }

        public override string ToString()
        {
            // Deleted instances show no period, and a missing sequence number prints as 0. The
            // period is shown converted to UTC.
            return string.Format("[{0}: '{1}'|{2}|Seq# {3}|{4}]", GetKindString(), (Subject ?? "<NULL>"), (!IsDeleted ? Period.ConvertToTimeZone(TimeZoneInfo.Utc).ToTimeString() : string.Empty), SequenceNumber.GetValueOrDefault(), Id);
        }
    }
}
