/*
 * Tests two parts of the appointment model. The first is MeetingMetaData.IsInSyncWith, which must
 * tell a booking's meeting apart from an appointment that differs in organizer, deletion, end
 * time, subject, privacy or any participant together with its declined response. The second is the
 * equality of ImmutableAppointmentId when only an Exchange entry id is known. Each out-of-sync
 * case changes one thing in a meeting that otherwise matches.
 */
using System;
using CalteRo;
using QuabeLio.Descriptors;
using Tallerel.Interchange.Messaging;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    public class AppointmentModelTests
    {
        [Fact]
        public void IsInSyncWith_ComparesDeletionParticipantsDeclinesTimesSubjectAndPrivacy()
        {
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);
            var organizer = new ParticipantDescriptor { SmtpAddress = "org@example.com", ResponseType = ParticipantResponseType.Organizer };
            // The invitee has only an Exchange address, with no SMTP address, and has declined, so
            // the meetings below must match it by that address.
            var invitee = new ParticipantDescriptor { ExchangeAddress = "/o=x/cn=b", ResponseType = ParticipantResponseType.Declined };
            var appointment = AppointmentInstance.Create(new AppointmentDescriptor
            {
                Id = new AppointmentId { GlobalAppointmentId = "0400" },
                Owner = organizer,
                Definition = new AppointmentDefinition { Subject = "Review", IsPublic = true, Participants = new[] { organizer, invitee }, Period = DateTimeRangeWithZone.FromUtc(start, start.AddHours(1), TimeZoneInfo.Utc) }
            });
            // Same definition with the organizer alone; the second assertion shows that it matches
            // a meeting whose participant list is empty.
            var organizerOnly = AppointmentInstance.Create(new AppointmentDescriptor
            {
                Id = new AppointmentId { GlobalAppointmentId = "0401" },
                Owner = organizer,
                Definition = new AppointmentDefinition { Subject = "Review", IsPublic = true, Participants = new[] { organizer }, Period = DateTimeRangeWithZone.FromUtc(start, start.AddHours(1), TimeZoneInfo.Utc) }
            });
            // Builds a meeting that agrees with both appointments in organizer, subject and times,
            // with the given participants added.
            Func<ParticipantDescriptor[], MeetingMetaData> meeting = participants =>
            {
                var result = new MeetingMetaData { OrganizerSmtpAddress = "org@example.com", Subject = "Review", StartUtc = start, EndUtc = start.AddHours(1) };
                result.Participants.AddRange(participants);
                return result;
            };
            // A separate instance with equal fields, so a match cannot rest on reusing the
            // appointment's own object.
            var declinedInvitee = new ParticipantDescriptor { ExchangeAddress = "/o=x/cn=b", ResponseType = ParticipantResponseType.Declined };

            Assert.True(meeting(new[] { organizer, declinedInvitee }).IsInSyncWith(appointment));
            // An empty participant list matches an appointment whose only participant is its
            // organizer.
            Assert.True(meeting(new ParticipantDescriptor[0]).IsInSyncWith(organizerOnly));

            var otherOrganizer = meeting(new ParticipantDescriptor[0]);
            otherOrganizer.OrganizerSmtpAddress = "other@example.com";
            var deleted = meeting(new[] { organizer, declinedInvitee });
            deleted.IsDeleted = true;
            var moved = meeting(new[] { organizer, declinedInvitee });
            moved.EndUtc = start.AddHours(2);
            var renamed = meeting(new[] { organizer, declinedInvitee });
            renamed.Subject = "Other";
            // Both appointments are public, so a private meeting differs.
            var madePrivate = meeting(new[] { organizer, declinedInvitee });
            madePrivate.IsPrivate = true;
            // Cases 5 to 7 are the declined invitee missing, the invitee present without its
            // declined response, and a declined participant the appointment lacks.
            var outOfSync = new[]
            {
                otherOrganizer, deleted, moved, renamed, madePrivate,
                meeting(new[] { organizer }),
                meeting(new[] { organizer, new ParticipantDescriptor { ExchangeAddress = "/o=x/cn=b" } }),
                meeting(new[] { organizer, new ParticipantDescriptor { SmtpAddress = "c@example.com", ResponseType = ParticipantResponseType.Declined } })
            };
            for (var i = 0; i < outOfSync.Length; i++)
            {
                // Case 0 is checked against the organizer-only appointment, whose participants
                // match its empty list, so only its organizer differs; the message names the
                // failing index.
                Assert.False(outOfSync[i].IsInSyncWith(i == 0 ? organizerOnly : appointment), "case " + i);
            }
        }

        [Fact]
        public void AppointmentIdsWithoutAGlobalIdDifferByEntryId()
        {
            // Each mutable AppointmentId is cast to ImmutableAppointmentId, so the assertions
            // compare through that type's equality.
            Func<string, string, ImmutableAppointmentId> id = (entryId, globalId) => (ImmutableAppointmentId)new AppointmentId { EntryId = entryId, GlobalAppointmentId = globalId };

            Assert.Equal(id("AAMk1", null), id("AAMk1", null));
            Assert.NotEqual(id("AAMk1", null), id("AAMk2", null));
            // A global id on one side makes the ids differ even when their entry ids agree.
            Assert.NotEqual(id("AAMk1", null), id("AAMk1", "0400"));
        }
    }
}
