/*
 * Turns Exchange calendar items into appointment descriptor snapshots, wrapped in success,
 * not-found or failure results, and can find the organizer's own copy of a meeting invitation.
 * Resolution rebinds the item with a property set chosen by its type and switches to the recurring
 * master for occurrences and exceptions. From that master it builds the definition, the
 * participants and the recurrence: the pattern plus modified and deleted occurrences, sorted by
 * original start. Organizer lookups impersonate the organizer on the same service, bind by the
 * invitation's clean global object id, and skip ids that the context's id map records as deleted.
 * The context's attendee converter shapes the organizer and attendee entries, and optional
 * recording settings write each successful result to a JSON file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Extensions;
using Tallerel.Interchange;
using QuabeLio.Descriptors;
using SyreTor.Outlook;

namespace CalteRo
{
    /// <summary>
    /// Holds no per-call state besides the shared context and the recording settings, so one
    /// instance can resolve many appointments one after another.
    /// </summary>
    public class AppointmentResolver
    {
        /// <summary>
        /// Supplies the id map checked before binding by id and the attendee converter used for the
        /// organizer and attendees; it is never null after construction.
        /// </summary>
        private readonly AppointmentResolutionContext _context;

        /// <summary>
        /// When Record is true and a RecordDirectory is set, each successful Resolve also writes
        /// the descriptor as JSON; the organizer resolver created in ResolveOrganizerAppointment
        /// gets the same settings object.
        /// </summary>
        public AppointmentRecordingSettings RecordingSettings { get; set; }
        /// <summary>
        /// Builds on AppointmentResolutionContext.Empty, so lookups and participant conversion
        /// depend on whatever id map and converter that context carries.
        /// </summary>
        public AppointmentResolver() : this(AppointmentResolutionContext.Empty)
        {
        }

        public AppointmentResolver(AppointmentResolutionContext context)
        {
            // Rejecting null here lets every later use of _context skip its own null check.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Builds a descriptor for the appointment. A null argument or a service without
        /// impersonation throws before the try block; any failure after that, including binding
        /// errors, comes back as a failed result keyed by the impersonated mailbox instead of being
        /// thrown.
        /// </summary>
        public AppointmentResolutionResult Resolve([NotNull] AppointmentBase appointment)
        {
            if (appointment == null)
            throw new ArgumentNullException(nameof(appointment));
            var service = appointment.Service;
            // The impersonated user id is the only mailbox identity available here; it keys every
            // result and the recording file name, so resolution refuses to start without it.
            if (service.ImpersonatedUserId == null)
                          throw new InvalidOperationException(
                              "Cannot resolve appointment without knowing the mail box address. Use impersonation to fix this.");
            
            var impersonatedUserId = service.ImpersonatedUserId.Id;
            try
            {
                // Rebinding replaces the caller's object, so the descriptor's id, owner, folder
                // and invitation flag come from the freshly loaded copy; if this bind throws, the
                // failed result carries the original object.
                appointment = BindAppropriateProperties(appointment);
                // Single items and masters act as their own master; the definition fields below
                // always read from masterAppointment.
                AppointmentBase masterAppointment = appointment;
                // Occurrences and exceptions carry no pattern of their own, so the series master
                // is bound and used for the definition.
                if (appointment.AppointmentType == AppointmentType.Occurrence ||
                    appointment.AppointmentType == AppointmentType.Exception)
                {
                    // appointment being here, means this is a recurring appointment.
                    // bind to the master appointment of this recurrence, and it's properties.
                    var recurringMaster = AppointmentBase.BindToRecurringMaster(service, appointment.Id,
                            AppointmentProperties.RecurringProperties);
                    // The master is rebound as well so that it gets the same type-driven property
                    // set, including the fallback when the recurring set reports a corrupt item.
                    recurringMaster = BindAppropriateProperties(recurringMaster);
                    masterAppointment = recurringMaster;
                }
                // The zone comes from the master, so the period and all recurrence times are
                // expressed in the series' zone.
                var timezone = masterAppointment.GetTimeZoneSafely();
                var recurrence = default(RecurrenceDescriptor);
                // Recurrence is described only when the loaded property set actually contains it;
                // after the corrupt-item fallback in BindAppropriateProperties it may be absent,
                // which leaves Recurrence null.
                if (masterAppointment.AppointmentType == AppointmentType.RecurringMaster &&
                    masterAppointment.GetLoadedPropertyDefinitions().Contains(AppointmentSchema.Recurrence))
                {
                    recurrence = CreateRecurrenceDescriptor(masterAppointment, timezone, service);
                }

                int? sequenceNumber = null;
                // Sequence numbers are kept only for meetings; plain appointments leave the value
                // null.
                if (masterAppointment.GetMeetingStatus() != MeetingStatus.NonMeeting)
                {
                    sequenceNumber = masterAppointment.AppointmentSequenceNumber;
                }

                // Definition fields describe the series through the master, while Id, owner,
                // folder, invitation flag and occurrence flag describe the item that was passed
                // in. An occurrence therefore reports its own id but the master's period,
                // participants and subject.
                var id = appointment.GetAppointmentId();
                var result = AppointmentResolutionResult.CreateSucceededResult(impersonatedUserId, appointment,
                    new AppointmentDescriptor()
                    {
                        Definition = new AppointmentDefinition()
                        {
                            SequenceNumber = sequenceNumber,
                            IsPublic = masterAppointment.Sensitivity == Sensitivity.Normal,
                            Participants = CreateParticipants(masterAppointment),
                            Period = DateTimeRangeWithZone.FromUtc(masterAppointment.Start, masterAppointment.End, timezone),
                            Subject = masterAppointment.GetSubject()
                        },
                        Id = id,
                        IsMeetingInvitation = appointment.IsMeetingInvitation(),
                        IsOccurrence = appointment.AppointmentType == AppointmentType.Exception ||
                                       appointment.AppointmentType == AppointmentType.Occurrence,
                        Owner = GetOrganizer(appointment),
                        ParentEntryId = appointment.ParentFolderId.UniqueId,
                        Recurrence = recurrence
                    });

                // Reading the property once keeps the check and the use on the same settings
                // object.
                var recordingSettings = RecordingSettings;
                if (recordingSettings?.Record == true && recordingSettings.RecordDirectory != null)
                {
                    // Only the descriptor is serialized, not the wrapping result with its mailbox
                    // id.
                    var serialized = result.Result.SerializeToJson();
                    var aptId = result.Result.Id.EffectiveId;
                    // A fixed prefix is dropped from the effective id before the file name is
                    // built, so only the rest of the id names the file.
                    if (aptId.StartsWith("040000008200E00074C5B7101A82E00800000000"))
                    {
                        aptId = aptId.Substring("040000008200E00074C5B7101A82E00800000000".Length);
                    }
                    // Example: mailbox M and an effective id made of the prefix followed by ABC123
                    // produce a file named M-ABC123.json in the record directory.
                    var serpath = impersonatedUserId + "-" + aptId;
                    recordingSettings.RecordDirectory.GetFile(serpath + ".json").WriteAllText(serialized);
                }
                return result;
            }
            catch (Exception x)
            {
                // The exception is not rethrown here; PreserveStackTrace runs on it first, and it
                // then travels inside the failed result.
                x.PreserveStackTrace();
                return AppointmentResolutionResult.CreateFailedResult(impersonatedUserId, appointment, x);
            }
        }

        /// <summary>
        /// Looks an appointment up by id in the impersonated mailbox and resolves it. When
        /// FindAppointment returns null, for example because the id map marks the item deleted, the
        /// result is not-found rather than failed.
        /// </summary>
        public AppointmentResolutionResult Resolve([NotNull] ExchangeAppointmentId id, [NotNull] ExchangeBaseService service)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            if (service.ImpersonatedUserId == null)
                throw new InvalidOperationException(
                    "Cannot resolve appointment without knowing the mail box address. Use impersonation to fix this.");
            var impersonatedUserId = service.ImpersonatedUserId.Id;
            
            AppointmentBase appointment = null;
            try
            {
                // The context's id map lets a known deletion skip the service round trip.
                appointment = FindAppointment(id, service, _context.IdMappings);
                return appointment == null
                    ? AppointmentResolutionResult.CreateNotFoundResult(impersonatedUserId)
                    : Resolve(appointment);
            }
            catch (Exception e)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_845,
                    $"Appointment resolution failed failed for appointment: {id}");
                // The inner Resolve already turns its own failures into results, so this catch
                // mostly handles lookup failures; in that case appointment is still null and the
                // result has no item.
                return appointment != null
                    ? AppointmentResolutionResult.CreateFailedResult(impersonatedUserId, appointment, e)
                    : AppointmentResolutionResult.CreateFailedResult(impersonatedUserId, e);
            }
        }
        
        /// <summary>
        /// Binds by id unless the map says this mailbox's appointment was deleted. A null map and a
        /// false answer both go ahead, because only an explicit true skips the bind. Returns null
        /// when skipped, and rethrows every bind failure after logging the three known mailbox
        /// problems.
        /// </summary>
        private static AppointmentBase FindAppointment(ExchangeAppointmentId id, ExchangeBaseService service, AppointmentIdMap idMappings)
        {
            var impersonatedUserId = service.ImpersonatedUserId.Id;
            AppointmentBase appointment = null;
            if (idMappings?.HasAppointmentBeenDeleted(impersonatedUserId, id) != true)
            {
                try
                {
                    appointment = id.Bind(service,
                        // note that we also bind to occurrence,
                        // as this can result in a logically correct
                        // appointment snapshot
                        AppointmentProperties.ExtendedProperties);
                }
                catch (ServiceResponseException x)
                {
                    // Only these three error codes get a specific log line; any other service
                    // error is rethrown without one.
                    if (x.ErrorCode == ServiceError.ErrorNonExistentMailbox)
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_846,
                            $"The calendar of the organizer ({impersonatedUserId}) could NOT be found for appointment: {id}");
                    }
                    else if (x.ErrorCode == ServiceError.ErrorImpersonateUserDenied)
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_847,
                            $"The service account was unable to impersonate the organizer ({impersonatedUserId}) for appointment: {id}");
                    }
                    else if (x.ErrorCode == ServiceError.ErrorMailReceiveQuotaExceeded)
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_848,
                            $"The organizer user ({impersonatedUserId}) doesn't have a valid Office 365 license. Appointment attempted to resolve: {id}");
                    }

                    // Rethrowing keeps the original error for the caller's catch, which turns it
                    // into a failed result.
                    throw;
                }
            }
            else
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_849,
                    $"Skipped lookup of organizer's ({impersonatedUserId}) appointment: {id}, as we have recorded that it has been deleted.");
            }

            return appointment;
        }

        /// <summary>
        /// Resolves both sides of an invitation: first the organizer's copy, then the invitation
        /// itself. An appointment that is not an invitation is rejected with ArgumentException.
        /// </summary>
        public AppointmentInvitationResolutionResult ResolveInvitation(
            [NotNull] AppointmentBase appointment)
        {
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));
            if (!appointment.IsMeetingInvitation())
                    throw new ArgumentException("Appointment is not an invitation", nameof(appointment));
            // Both calls report service failures as results, so one side can fail while the other
            // succeeds.
            return  new AppointmentInvitationResolutionResult(ResolveOrganizerAppointment(appointment), Resolve(appointment));
        }

        /// <summary>
        /// Finds the organizer's copy of an invitation while impersonating the organizer, then
        /// resolves it with a separate resolver. Not-found results and failures are reported
        /// against the organizer's address, not the invitee's mailbox.
        /// </summary>
        public AppointmentResolutionResult ResolveOrganizerAppointment([NotNull] AppointmentBase appointment)
        {
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));
            if (!appointment.IsMeetingInvitation())
                    throw new ArgumentException("Appointment is not an invitation", nameof(appointment));
            
            var service = appointment.Service;
            // Impersonation lasts for the using block, so binding and the nested Resolve both run
            // against the service while it impersonates the organizer.
            using (service.Impersonate(appointment.GetOrganizer()))
            {
                AppointmentBase organizerAppointment = null;
                try
                {
                    organizerAppointment = FindOrganizerAppointmentForInvitationImpl(appointment, service,
                        _context.IdMappings,
                        // orphaned appointments may have an
                        // originalstart set for their intended
                        // recurring master appointment.
                        // resolveRecurrenceMasterForOrphanedAppointments: We need
                        // to ensure that we load the master appointment
                        // this way - not just the occurrence.
                        true);
                    // A null here covers a missing organizer, an invalid global object id and a
                    // recorded deletion.
                    if (organizerAppointment == null)
                    {
                        return AppointmentResolutionResult.CreateNotFoundResult(appointment.GetOrganizer().Address);
                    }

                    // The nested resolver is built on the empty context and shares only the
                    // recording settings with this instance.
                    var organizerResolver = new AppointmentResolver() {RecordingSettings = RecordingSettings};
                    var organizerResolutionResult = organizerResolver.Resolve(organizerAppointment);
                    // Result is read only after Succeeded is true; failed nested results are
                    // returned unchanged.
                    if (organizerResolutionResult.Succeeded && organizerResolutionResult.Result.IsMeetingInvitation)
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_195,
                            "Exchange reported the organizer appointment as a meeting invitation: " +
                            organizerAppointment.ToSummary(true));
                        // we can't leave it being invitation, as the consumer will be lead into
                        // believing that this is the second occurence of the invitation.
                        organizerResolutionResult.Result.IsMeetingInvitation = false;
                    }

                    return organizerResolutionResult;
                }
                catch (Exception x)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_850,
                        $"Organizer appointment resolution failed failed for appointment invitation: {appointment.ToSummary(true)}");
                    // If the lookup had already produced an item, the failed result carries it;
                    // otherwise only the organizer address and the error are recorded.
                    return organizerAppointment != null
                        ? AppointmentResolutionResult.CreateFailedResult(appointment.GetOrganizer().Address,
                            organizerAppointment, x)
                        : AppointmentResolutionResult.CreateFailedResult(appointment.GetOrganizer().Address, x);
                }
            }
        }

        // DON'T INVOKE THE FOLLOWING METHODS FROM THE INSTANCE METHODS. IT WILL RESULT IN MULTIPLE
        // CLASSES RECORDING THE SAME APPOINTMENT
        // We do static for testability. Only then we have clarity of things the class depends on. 
        public static AppointmentLookupResult FindOrganizerAppointmentForInvitation(
            [NotNull] AppointmentBase appointment, [NotNull] ExchangeBaseService service, AppointmentIdMap idMappings = null)
        {
            // Static lookup that returns the organizer's item without resolving it. Unlike
            // ResolveOrganizerAppointment, it keeps the original occurrence start, so an orphaned
            // occurrence is looked up as an occurrence rather than as its master. The address and
            // id are computed before the try block, so failures there propagate instead of
            // becoming a failed lookup.
            var organizerAddress = appointment.GetOrganizerAddress();
            // This id matches the one the Impl builds when the orphan option is off, so callers
            // get the id that was actually searched for.
            var organizerId = ExchangeAppointmentId.CreateFromCleanGlobalObjectId(
                appointment.GetCleanGlobalObjectId(),
                appointment.GetOriginalOccurrenceStartUtc());
            try
            {
                // Impersonation covers only the lookup; any exception inside it, including bind
                // errors rethrown by the Impl, is caught below and becomes a failed lookup.
                using (service.Impersonate(appointment.GetOrganizer()))
                {
                    var organizerAppointment = FindOrganizerAppointmentForInvitationImpl(appointment, service,
                        idMappings);
                    return organizerAppointment == null
                        ? AppointmentLookupResult.CreateNotFoundResult(organizerAddress, organizerId)
                        : AppointmentLookupResult.CreateSucceededResult(organizerAddress, organizerId,
                            organizerAppointment);
                }
            }
            catch (Exception x)
            {
                return AppointmentLookupResult.CreateFailedResult(organizerAddress,
                    organizerId, x);
            }
        }

        
        /// <summary>
        /// Returns the meeting organizer's appointment.
        ///
        /// So if the organizer creates a meeting with me, with the appointment linked to his calendar,
        /// then this method will return the organizer's appointment copy.
        /// </summary>
        private static AppointmentBase FindOrganizerAppointmentForInvitationImpl(
            [NotNull] AppointmentBase appointment, [NotNull] ExchangeBaseService service, AppointmentIdMap idMappings, bool resolveRecurrenceMasterForOrphanedAppointments = false)
        {
            if (appointment == null)
                throw new ArgumentNullException(nameof(appointment));
            if (service == null)
                throw new ArgumentNullException(nameof(service));

            // An appointment that is not an invitation yields null rather than an error, and the
            // static caller reports that as not found.
            if (!appointment.IsMeetingInvitation())
            {
                return null;
            }

            AppointmentBase organizerAppointment = null;
            var organizer = appointment.GetOrganizer();
            // Without an organizer there is nothing to impersonate or look up, so the result stays
            // null.
            if (organizer != null)
            {
                var cleanGid = appointment.GetCleanGlobalObjectId();
                // The code relies on the clean global object id to reach the organizer's copy; an
                // invalid one is logged and yields null.
                if (ExchangeAppointmentId.IsValidCleanGlobalObjectId(cleanGid))
                {
                    var ogocUtc = appointment.GetOriginalOccurrenceStartUtc();
                    // With the orphan option on, an orphaned invitation drops its original start,
                    // so the id points at the recurring master instead of one occurrence; the
                    // static entry point leaves the option off.
                    if (resolveRecurrenceMasterForOrphanedAppointments && appointment.IsOrphaned())
                    {
                        ogocUtc = null;
                    }
                    var organizerAppointmentId = ExchangeAppointmentId.CreateFromCleanGlobalObjectId(cleanGid, ogocUtc);
                    // Deletions are recorded per organizer address, so the check uses the
                    // organizer's address rather than the invitee's mailbox.
                    if (idMappings?.HasAppointmentBeenDeleted(appointment.GetOrganizerAddress(), organizerAppointmentId) != true)
                    {
                        // Warmup is true when the invitation was created within five minutes of
                        // now in either direction, because Duration makes the difference absolute.
                        // Created 2 minutes ago gives true, 10 minutes ago gives false, and a
                        // creation time 3 minutes in the future also gives true.
                        var warmup = (SystemTime.UtcNow() - appointment.DateTimeCreated).Duration() < TimeSpan.FromMinutes(5);
                        try
                        {
                            organizerAppointment = organizerAppointmentId.Bind(service,
                                // note that we also bind to occurrence,
                                // as this can result in a logically correct
                                // appointment snapshot
                                AppointmentProperties.ExtendedProperties, warmup);
                        }
                        catch (ServiceResponseException x)
                        {
                            if (x.ErrorCode == ServiceError.ErrorNonExistentMailbox)
                            {
                                Log.Info(UncategorizedLogEvents.Uncategorized_851,
                                    $"The calendar of the organizer ({organizer}) could NOT be found for appointment: {appointment.ToSummary(true)}");
                            }
                            else if (x.ErrorCode == ServiceError.ErrorImpersonateUserDenied)
                            {
                                Log.Info(UncategorizedLogEvents.Uncategorized_852,
                                    $"The service account was unable to impersonate the organizer ({organizer}) for appointment: {appointment.ToSummary(true)}");
                            }
                            else if (x.ErrorCode == ServiceError.ErrorMailReceiveQuotaExceeded)
                            {
                                Log.Info(UncategorizedLogEvents.Uncategorized_853,
                                    $"The organizer user ({organizer}) doesn't have a valid Office 365 license. Appointment attempted to resolve: {appointment.ToSummary(true)}");
                            }
                            // After logging, the error is rethrown so that the caller records a
                            // failed result or a failed lookup.
                            throw;
                        }
                    }
                    else
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_854,
                            $"Skipped lookup of organizer's ({organizer}) appointment: {appointment.ToSummary(true)}, as we have recorded that it has been deleted.");
                    }
                }
                else
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_855, "Appointment has invalid or unexpected CleanGlobalObjectId for appointment: " + cleanGid + ". Summary: " + appointment.ToSummary(true));
                }
            }

            return organizerAppointment;
        }

        /// <summary>
        /// Picks the property set by appointment type. A recurring master first tries the recurring
        /// set; a corrupt-item error falls through to the default set for non-meetings or the
        /// extended set for meetings, and any other bind error propagates. Example: a corrupt
        /// master that IsMeeting ends up bound with ExtendedProperties.
        /// </summary>
        private AppointmentBase BindAppropriateProperties(AppointmentBase appointment)
        {
            if (appointment.AppointmentType == AppointmentType.RecurringMaster)
            {
                try
                {
                    return AppointmentBinder.Bind(appointment, AppointmentProperties.RecurringProperties);
                }
                catch (ServiceResponseException x) when (x.ErrorCode == ServiceError.ErrorItemCorrupt)
                {
                    // item corrupt
                    // fall back to binding the default or extended properties below.
                }
            }
            if (!appointment.IsMeeting)
            {
                return AppointmentBinder.Bind(appointment, AppointmentProperties.DefaultProperties);
            }
            return AppointmentBinder.Bind(appointment, AppointmentProperties.ExtendedProperties);
        }

        /// <summary>
        /// Builds the organizer's entry through the context converter, then overwrites its response
        /// type with Organizer, so the converter's own response value is discarded. Returns null
        /// when there is no organizer.
        /// </summary>
        private ParticipantDescriptor GetOrganizer(AppointmentBase appointment)
        {
            var organizer = appointment.GetOrganizer();
            if (organizer == null) return null;
            // the method organizer counts as the participant.
            ParticipantDescriptor organizerDescriptor =
                ConvertToParticipantDescriptor(new Attendee(organizer));
            organizerDescriptor.ResponseType = ParticipantResponseType.Organizer;
            return organizerDescriptor;
        }

        /// <summary>
        /// Collects the organizer (meetings only), every attendee and, for invitations, the
        /// invitee's own entry, then drops email duplicates. Distinct keeps the first entry it
        /// meets, so the organizer entry with response type Organizer wins over a matching attendee
        /// entry.
        /// </summary>
        private ParticipantDescriptor[] CreateParticipants(AppointmentBase appointment)
        {
            List<ParticipantDescriptor> list = new List<ParticipantDescriptor>();
            // the organizer counts as a participant too.
            if (appointment.GetMeetingStatus() != MeetingStatus.NonMeeting)
            {
                list.Add(GetOrganizer(appointment));
            }
            list.AddRange(appointment.GetAllAttendees().Select(attendee =>
            {
                return ConvertToParticipantDescriptor(attendee);
            }));

            
            // https://support.microsoft.com/en-us/help/3014056/you-may-receive-one-or-more-subscription-messages-for-a-single-update-request-from-exchange-server
            // meeting creator participant will not be included in the RequiredAttendee or Optional Attendance list (at least this appears to be the case to me)
            // so we ensure that we have the meeting invitation recipient in the list
            if (appointment.IsMeetingInvitation() &&
                !list.IsInvited(appointment.Service.ImpersonatedUserId.Id)
                && (appointment.AppointmentType == AppointmentType.Single ||
                    appointment.AppointmentType == AppointmentType.RecurringMaster)
                )
            {
                // Add us as a participant, if we aren't invited already.
                var recipient = AppointmentExtensions.CreateParticipantDescriptor(new Attendee(appointment.Service.ImpersonatedUserId.Id));
                // The invitee's own response type is used, and the entry comes from
                // AppointmentExtensions rather than the context converter; occurrences and
                // exceptions never get this extra entry.
                recipient.ResponseType = appointment.MyResponseType;
                list.Add(recipient);
            }

            // only distinct guys please
            return list.Distinct(ParticipantEmailAddressEqualityComparer.Instance).ToArray();
        }

        /// <summary>
        /// Every organizer and attendee conversion goes through this single call, so changing the
        /// context's converter changes all of them.
        /// </summary>
        private ParticipantDescriptor ConvertToParticipantDescriptor(Attendee attendee)
        {
            return _context.AttendeeConverter.ConvertToParticipantDescriptor(attendee);
        }

        /// <summary>
        /// Returns null for single items and throws for anything except a recurring master.
        /// Otherwise it combines the pattern from CreateOriginalRecurrenceDescriptor with
        /// exceptions, which need the service to bind modified occurrences.
        /// </summary>
        private RecurrenceDescriptor CreateRecurrenceDescriptor(
            [NotNull] AppointmentBase appointment, [NotNull] TimeZoneInfo appointmentTimeZone,
            [NotNull] ExchangeBaseService service)
        {
            if (appointment.AppointmentType == AppointmentType.Single)
            {
                return null;
            }

            if (appointment.AppointmentType != AppointmentType.RecurringMaster)
            {
                throw new NotSupportedException(
                    "Not supported yet. Load recurring master to obtain meta-data about the recurrence");
            }
            RecurrenceDescriptor descriptor = CreateOriginalRecurrenceDescriptor(appointment,appointmentTimeZone);
            // Replaces the empty exception array that the pattern builder sets.
            descriptor.Exceptions = GetRecurrenceExceptions(appointment,appointmentTimeZone, service);
            return descriptor;
        }

        /// <summary>
        /// Describes the recurrence pattern alone, with an empty exception list; it needs no
        /// service. Single items return null, and occurrences or exceptions throw
        /// NotSupportedException.
        /// </summary>
        public static RecurrenceDescriptor CreateOriginalRecurrenceDescriptor(AppointmentBase appointment, TimeZoneInfo appointmentTimeZone)
        {
            if (appointment.AppointmentType == AppointmentType.Single)
            {
                return null;
            }

            if (appointment.AppointmentType != AppointmentType.RecurringMaster)
            {
                throw new NotSupportedException(
                    "Not supported yet. Load recurring master to obtain meta-data about the recurrence");
            }

            var r = appointment.Recurrence;
            // The cast keeps whole minutes only, so a 90.5-minute appointment gives 90.
            var duration = (int) appointment.Duration.TotalMinutes;
            // Start and end are converted from UTC into the appointment's zone; only their time of
            // day is used below.
            var originalStartTime = DateTimeWithZone.FromUtc(appointment.Start, appointmentTimeZone).LocalTime;
            var originalEndTime = DateTimeWithZone.FromUtc(appointment.End, appointmentTimeZone).LocalTime;

            // A UTC pattern start is first converted into the zone, while any other kind is
            // treated as already local to the zone; only the date part is kept. Example: 23:30 UTC
            // on the 1st in a UTC+2 zone becomes the 2nd.
            var patternStartDate = r.StartDate.Kind == DateTimeKind.Utc
                                       ? DateTimeWithZone.FromUtc(r.StartDate, appointmentTimeZone).LocalTime
                                           .Date
                                       : new DateTimeWithZone(r.StartDate, appointmentTimeZone).LocalTime.Date;
            

            // Start and end keep only the local time of day, placed on a fixed base date, so a
            // 14:00 UTC start in a UTC+2 zone is stored as 16:00 on that date.
            var descriptor = new RecurrenceDescriptor()
            {
                RecurrenceType = GetRecurrentType(r),
                // Times should not be converted to utc
            StartTime = new DateTime(1899, 12, 30).Add(originalStartTime.TimeOfDay).InTimeZone(appointmentTimeZone),
                EndTime = new DateTime(1899, 12, 30).Add(originalEndTime.TimeOfDay).InTimeZone(appointmentTimeZone),
                Regenerate = IsRegenerationPattern(r),
                IsInfiniteRecurrence = !r.HasEnd,
                NumberOfOccurrences = r.NumberOfOccurrences ?? 0,
                Duration = duration,
                DayOfMonth = GetDayOfMonth(r),
                Interval = GetInterval(r),
                MonthOfYear = GetMonthOfYear(r),
                DayOfWeekMask = GetDayOfWeekMask(r),
                Instance = GetInstance(r),
                PatternStartDate = patternStartDate.InTimeZone(appointmentTimeZone),
                Exceptions = new AppointmentOccurrenceDescriptor[0]
            };
            // The end date is set only for patterns that have one, with the same UTC-or-local rule
            // as the start date; otherwise PatternEndDate keeps its default.
            if (r.EndDate != null)
            {
                var patternEndDate = r.EndDate.Value.Kind == DateTimeKind.Utc
                                         ? DateTimeWithZone.FromUtc(r.EndDate.Value, appointmentTimeZone).LocalTime
                                             .Date
                                         : new DateTimeWithZone(r.EndDate.Value, appointmentTimeZone).LocalTime.Date;
                descriptor.PatternEndDate = patternEndDate.InTimeZone(appointmentTimeZone);
            }

            return descriptor;
            
        }
        
        /// <summary>
        /// Has a list of occurrences only if they are occurring
        /// </summary>
        private AppointmentOccurrenceDescriptor[] GetRecurrenceExceptions(AppointmentBase appointment, TimeZoneInfo timeZone, ExchangeBaseService service)
        {
            // Modified occurrences come first and deleted ones are appended, then both are sorted
            // together by original start. A deleted 10:00 occurrence therefore lands before a
            // modified 11:00 one, whichever list it came from.
            var exceptions = new List<AppointmentOccurrenceDescriptor>();
            // AddRange enumerates the lazy iterator at once, so the batch bind request runs here.
            exceptions.AddRange(CreateOccurenceExceptionDescriptors(appointment,timeZone, service));
            exceptions.AddRange(CreateDeletedOccurrenceDescriptor(appointment,timeZone));
            // Order by date of occurrence
            return exceptions.OrderBy(excep => excep.OriginalStartTime).ToArray();
        }
        
        /// <summary>
        /// Yields one descriptor per modified occurrence and binds all of them in one batch. If the
        /// batch call throws, each occurrence is approximated from its OccurrenceInfo times and the
        /// master's data; otherwise each response is paired with its OccurrenceInfo by position.
        /// </summary>
        private IEnumerable<AppointmentOccurrenceDescriptor> CreateOccurenceExceptionDescriptors(AppointmentBase appointmentMaster, TimeZoneInfo timeZone, ExchangeBaseService service)
        {
            // Please reference here in case of future changes: https://stackoverflow.com/questions/8771900/exchange-web-service-ewserrorcalendarisgenerallybusy 
            // To accurately gather all information, bounding is required, smh
            OccurrenceInfoCollection occurrenceInfoCollection = appointmentMaster.ModifiedOccurrences;
            if (occurrenceInfoCollection != null)
            {
                // An empty collection yields nothing and makes no service call.
                if (occurrenceInfoCollection.Count == 0) yield break;

                // OccurrenceInfo may be corrupt - It may not have store related id's
                List<GetItemResponseBase> boundOccurrences = null;
                try
                {
                    // Responses are indexed below by the position of their id in this request, so
                    // the code depends on the service returning one response per id, in the same
                    // order.
                    boundOccurrences = service.BindToItems(occurrenceInfoCollection.Select(x => x.ItemId),
                            AppointmentProperties.ExtendedProperties)
                        .ToList();
                }
                catch (Exception x)
                {
                    // Exceptions that are not service responses are logged with NoError as the
                    // code; the exception is swallowed so that the approximation below runs.
                    var serviceErrorCode = ServiceError.NoError;
                    if (x is ServiceResponseException resp)
                    {
                        serviceErrorCode = resp.ErrorCode;
                    }
                    Log.Error(UncategorizedLogEvents.Uncategorized_771, $"An error occurred while binding occurrences ({serviceErrorCode})", x);
                }
                
                if (boundOccurrences == null)
                {
                    // in case of failure, skip resolving the occurrence daata.
                    Log.Info(UncategorizedLogEvents.Uncategorized_856,
                        "Binding modified occurrences failed. Will approximate occurrence descriptors.");
                    // Approximations take their times from the OccurrenceInfo, but their
                    // participants, sensitivity and subject from the master, and they have no
                    // sequence number.
                    foreach (OccurrenceInfo occurrenceInfo in occurrenceInfoCollection)
                    {
                        yield return new AppointmentOccurrenceDescriptor()
                        {
                            SequenceNumber = null, // can't resolve this. meh, binding is busted.
                            IsDeleted = false,
                            IsException = true,
                            IsPublic =  appointmentMaster.Sensitivity == Sensitivity.Normal,
                            OriginalStartTime =
                                DateTimeWithZone.FromUtc(occurrenceInfo.OriginalStart, timeZone),
                            Participants = CreateParticipants(appointmentMaster),
                            Period = DateTimeRangeWithZone.FromUtc(occurrenceInfo.Start, occurrenceInfo.End, timeZone),
                            Subject = appointmentMaster.GetSubject()
                        };
                    }
                }
                else
                {
                    for (int i = 0; i < occurrenceInfoCollection.Count; ++i)
                    {
                        var info = occurrenceInfoCollection[i];
                        var itemResponse = boundOccurrences[i];
                        var occurrenceIsCancelled = false;

                        // A response without an appointment item means that occurrence failed to
                        // bind; its error code decides between a cancelled occurrence and a
                        // placeholder.
                        var boundOccurrence = itemResponse.Item as AppointmentBase;
                        if (boundOccurrence == null)
                        {
                            var errorCode = itemResponse.ErrorCode;
                            // Both of these codes are treated as a cancelled occurrence.
                            if (errorCode == ServiceError.ErrorCalendarOccurrenceIsDeletedFromRecurrence ||
                                errorCode ==
                                 ServiceError.ErrorInvalidOperation) // ews can complain that event is cancelled event though eventState element says otherwise
                            {
                                occurrenceIsCancelled = true;
                            }
                            
                            Log.Info(EwsLogEvents.BindingOccurenceFailed, $"An error occurred while binding occurrence.",new
                            {
                                ServiceError = errorCode,
                                ServiceMessage = itemResponse.ErrorMessage,
                                OccurrenceId = info.ItemId.ToDebugString(),
                                ParsedCancel = occurrenceIsCancelled 
                            });
                        }
                        
                        // A cancelled occurrence is reported as deleted, spanning the master's
                        // duration from its original start like CreateDeletedOccurrenceDescriptor
                        // does, with no participants and no sequence number.
                        if (occurrenceIsCancelled)
                        {
                            // we can't resolve the appointment/occurrence
                            // as it is cancelled. So we generate an appointment/occurrence on our own.
                            var duration = appointmentMaster.Duration;
                            var originalStartTime = DateTimeWithZone.FromUtc(info.OriginalStart, timeZone);
                            var durationTime = new DateTimeRangeWithZone(originalStartTime, originalStartTime.Add(duration));
                            yield return new AppointmentOccurrenceDescriptor()
                            {
                                IsDeleted = true,
                                IsException = true,
                                Period = durationTime,
                                OriginalStartTime = originalStartTime,
                                IsPublic = appointmentMaster.Sensitivity == Sensitivity.Normal,
                                Subject = appointmentMaster.GetSubject()
                            };
                        }
                        else
                        {
                            int? sequenceNumber = null;
                            // For a null occurrence the comparison is null against NonMeeting,
                            // which is unequal, but the conditional read still yields null.
                            if (boundOccurrence?.GetMeetingStatus() != MeetingStatus.NonMeeting)
                            {
                                sequenceNumber = boundOccurrence?.AppointmentSequenceNumber;
                            }
                            // An occurrence that failed to bind for any other reason still yields
                            // a descriptor: public, with no participants and subject N/A, and with
                            // times from the OccurrenceInfo.
                            yield return new AppointmentOccurrenceDescriptor()
                            {
                                SequenceNumber = sequenceNumber,
                                IsDeleted = false,
                                IsException = true,
                                IsPublic = boundOccurrence == null ||boundOccurrence.Sensitivity == Sensitivity.Normal,
                                OriginalStartTime =
                                    DateTimeWithZone.FromUtc(info.OriginalStart,
                                        timeZone),
                                Participants = boundOccurrence == null ? new ParticipantDescriptor[0] : CreateParticipants(boundOccurrence),
                                Period = DateTimeRangeWithZone.FromUtc(info.Start, info.End,
                                    timeZone),
                                Subject = boundOccurrence == null ? "N/A" : boundOccurrence.GetSubject()
                            };
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Deleted occurrences carry only an original start, so their period is rebuilt from the
        /// master's duration: an original start of 09:00 with a 45-minute master gives 09:00 to
        /// 09:45. A null collection yields nothing.
        /// </summary>
        private static IEnumerable<AppointmentOccurrenceDescriptor> CreateDeletedOccurrenceDescriptor(
            AppointmentBase appointmentMaster, TimeZoneInfo timeZone)
        {
            DeletedOccurrenceInfoCollection col = appointmentMaster.DeletedOccurrences;
            if (col != null)
            {
                var duration = appointmentMaster.Duration;
                foreach (DeletedOccurrenceInfo deletedOccurrence in col)
                {
                    var originalStartTime = DateTimeWithZone.FromUtc(deletedOccurrence.OriginalStart, timeZone);
                    var durationTime = new DateTimeRangeWithZone(originalStartTime, originalStartTime.Add(duration));
                    yield return new AppointmentOccurrenceDescriptor()
                    {
                        IsDeleted = true,
                        IsException = true,
                         Period = durationTime,
                        OriginalStartTime =
                            originalStartTime,
                        IsPublic = appointmentMaster.Sensitivity == Sensitivity.Normal,
                        Subject = appointmentMaster.GetSubject()
                    };
                }
            }
        }
        
        /// <summary>
        /// Only relative monthly and relative yearly patterns have a week-of-month instance; every
        /// other pattern gives 0.
        /// </summary>
        private static int GetInstance(Recurrence recurrence)
        {
            if (recurrence is Recurrence.RelativeMonthlyPattern relmon)
            {
                return ConvertToInstanceNumber(relmon.DayOfTheWeekIndex);
            }

            if (recurrence is Recurrence.RelativeYearlyPattern relyear)
            {
                return ConvertToInstanceNumber(relyear.DayOfTheWeekIndex);
            }
            return 0;
        }

        /// <summary>
        /// First through Fourth map to 1 through 4 and Last maps to 5; any other value throws
        /// NotSupportedException.
        /// </summary>
        private static int ConvertToInstanceNumber(DayOfTheWeekIndex index)
        {
            switch (index)
            {
                case DayOfTheWeekIndex.First:
                    return 1;
                case DayOfTheWeekIndex.Second:
                    return 2;
                case DayOfTheWeekIndex.Third:
                    return 3;
                case DayOfTheWeekIndex.Fourth:
                    return 4;
                case DayOfTheWeekIndex.Last:
                    return 5;
                default:
                    throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Weekly patterns contribute their set of days and relative patterns their single day
        /// value; all other patterns give None.
        /// </summary>
        private static DaysOfWeek GetDayOfWeekMask(Recurrence recurrence)
        {
            if (recurrence is Recurrence.WeeklyPattern weekPattern)
            {
                return Convert(weekPattern.DaysOfTheWeek);
            }
            if (recurrence is Recurrence.RelativeMonthlyPattern relmon)
            {
                return Convert(relmon.DayOfTheWeek);
            }
            if (recurrence is Recurrence.RelativeYearlyPattern relyear)
            {
                return Convert(relyear.DayOfTheWeek);
            }
            return DaysOfWeek.None;
        }
        
        /// <summary>
        /// ORs each converted day into the mask, starting from the first one; an empty collection
        /// returns None. Example: Monday and Friday give Monday | Friday.
        /// </summary>
        private static DaysOfWeek Convert(DayOfTheWeekCollection collection)
        {
            bool first = false;
            var days = DaysOfWeek.None;
            foreach (DayOfTheWeek dt in collection)
            {
                var converted = Convert(dt);
                if (first == false)
                {
                    days = converted;
                    first = true;
                }
                else
                {
                    days = days | converted;
                }
            }
            return days;
        }
        
        /// <summary>
        /// The aggregate values Day, Weekday and WeekendDay map to their own flags rather than
        /// being expanded into days; unknown values throw with the value's name.
        /// </summary>
        private static DaysOfWeek Convert(DayOfTheWeek dayOfTheWeek)
        {
            switch (dayOfTheWeek)
            {
                case DayOfTheWeek.Monday: return DaysOfWeek.Monday;
                case DayOfTheWeek.Tuesday: return DaysOfWeek.Tuesday;
                case DayOfTheWeek.Wednesday: return DaysOfWeek.Wednesday;
                case DayOfTheWeek.Thursday: return DaysOfWeek.Thursday;
                case DayOfTheWeek.Friday: return DaysOfWeek.Friday;
                case DayOfTheWeek.Saturday: return DaysOfWeek.Saturday;
                case DayOfTheWeek.Sunday: return DaysOfWeek.Sunday;
                case DayOfTheWeek.Day:
                    return DaysOfWeek.Day;
                case DayOfTheWeek.Weekday:
                    return DaysOfWeek.Weekday;
                case DayOfTheWeek.WeekendDay:
                    return DaysOfWeek.WeekendDay;
                default:
                    throw new NotSupportedException(dayOfTheWeek.ToString());
            }
        }
        
        /// <summary>
        /// Absolute and relative yearly patterns report their month as the enum's integer value;
        /// all other patterns give 0.
        /// </summary>
        private static int GetMonthOfYear(Recurrence recurrence)
        {
            if (recurrence is Recurrence.YearlyPattern yearPattern)
            {
                return (int)yearPattern.Month;
            }
            if (recurrence is Recurrence.RelativeYearlyPattern relyear)
            {
                return (int)relyear.Month;
            }
            return 0;
        }

        /// <summary>
        /// Interval-based patterns report their own interval; any other pattern falls back to 12.
        /// </summary>
        private static int GetInterval(Recurrence recurrence)
        {
            if (recurrence is Recurrence.IntervalPattern interval)
            {
                return interval.Interval;
            }
            return 12; // magic constant.
        }

        /// <summary>
        /// Only absolute monthly and absolute yearly patterns have a fixed day of month; all other
        /// patterns give 0.
        /// </summary>
        private static int GetDayOfMonth(Recurrence recurrence)
        {
            if (recurrence is Recurrence.MonthlyPattern monthPattern)
            {
                return monthPattern.DayOfMonth;
            }
            if (recurrence is Recurrence.YearlyPattern yearPattern)
            {
                return yearPattern.DayOfMonth;
            }
            return 0;
        }

        /// <summary>
        /// The comparison uses exact types, so a class derived from one of these patterns would not
        /// count as regenerating.
        /// </summary>
        private static bool IsRegenerationPattern(Recurrence recurrence)
        {
            var type = recurrence.GetType();
            return type == typeof(Recurrence.DailyRegenerationPattern) ||
                   type == typeof(Recurrence.WeeklyRegenerationPattern) ||
                   type == typeof(Recurrence.MonthlyRegenerationPattern) ||
                   type == typeof(Recurrence.YearlyRegenerationPattern);
        }

        /// <summary>
        /// Regenerating and plain variants map to the same type, so the difference shows only in
        /// Regenerate. Any unlisted pattern type throws NotSupportedException, which Resolve turns
        /// into a failed result.
        /// </summary>
        private static RecurrenceType GetRecurrentType(Recurrence recurrence)
        {
            var type = recurrence.GetType();
            if (type == typeof(Recurrence.DailyPattern) || type == typeof(Recurrence.DailyRegenerationPattern))
            {
                return RecurrenceType.Daily;
            }
            if (type == typeof(Recurrence.WeeklyPattern) || type == typeof(Recurrence.WeeklyRegenerationPattern))
            {
                return RecurrenceType.Weekly;
            }
            if (type == typeof(Recurrence.MonthlyPattern) || type == typeof(Recurrence.MonthlyRegenerationPattern))
            {
                return RecurrenceType.Monthly;
            }
            if (type == typeof(Recurrence.RelativeMonthlyPattern))
            {
                return RecurrenceType.RelativeMonthly;
            }
            if (type == typeof(Recurrence.YearlyPattern) || type == typeof(Recurrence.YearlyRegenerationPattern))
            {
                return RecurrenceType.Yearly;
            }
            if (type == typeof(Recurrence.RelativeYearlyPattern))
            {
                return RecurrenceType.RelativeYearly;
            }
            throw new NotSupportedException(type + " is not supported.");
        }

        
    }
    
    public partial class AppointmentInvitationResolutionResult
    {
        public AppointmentResolutionResult OrganizerAppointmentResult { get; }
        public AppointmentResolutionResult InvitationAppointmentResult { get; }

        /// <summary>
        /// Pairs the organizer's result with the invitee's result; both are required, and a null
        /// for either throws ArgumentNullException.
        /// </summary>
        public AppointmentInvitationResolutionResult(AppointmentResolutionResult
                organizerAppointmentResult,
            AppointmentResolutionResult invitationAppointmentResult)
        {
            OrganizerAppointmentResult = organizerAppointmentResult ?? throw new ArgumentNullException(nameof(organizerAppointmentResult));
            InvitationAppointmentResult = invitationAppointmentResult ?? throw new ArgumentNullException(nameof(invitationAppointmentResult));
        }
    }
}
