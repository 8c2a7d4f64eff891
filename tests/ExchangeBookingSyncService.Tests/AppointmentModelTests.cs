using System;
using System.Linq;
using CalteRo;
using Microsoft.Exchange.WebServices.Data;
using QuabeLio.Descriptors;
using SyreTor.Outlook;
using Tallerel.Interchange.Messaging;
using Tallerel.Serialization;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    public class AppointmentModelTests
    {
        // Central European rules without depending on the machine's time zone data: summer time
        // from the last Sunday of March 02:00 to the last Sunday of October 03:00.
        private static readonly TimeZoneInfo Cet = TimeZoneInfo.CreateCustomTimeZone("Test CET", TimeSpan.FromHours(1), "Test CET", "Test CET", "Test CEST",
            new[]
            {
                TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(new DateTime(2000, 1, 1), new DateTime(2099, 12, 31), TimeSpan.FromHours(1),
                    TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                    TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday))
            });

        private static RecurrenceDescriptor Pattern(RecurrenceType type, DateTime patternStart, int count, TimeZoneInfo zone = null)
        {
            zone = zone ?? Cet;
            return new RecurrenceDescriptor
            {
                RecurrenceType = type,
                StartTime = new DateTime(1899, 12, 30, 9, 0, 0).InTimeZone(zone),
                EndTime = new DateTime(1899, 12, 30, 10, 0, 0).InTimeZone(zone),
                Duration = 60,
                Interval = 1,
                PatternStartDate = patternStart.InTimeZone(zone),
                NumberOfOccurrences = count
            };
        }

        private static string[] Starts(RecurrenceDescriptor recurrence, bool ignoreExceptions = true)
        {
            return new OutlookRecurrencePatternParser().ParseRecurrence(recurrence, ignoreExceptions)
                .Select(x => x.Start.ToString("yyyy-MM-dd HH:mm")).ToArray();
        }

        [Fact]
        public void ParseRecurrence_ExpandsEachPatternKind()
        {
            var daily = Pattern(RecurrenceType.Daily, new DateTime(2026, 3, 27), 3);
            daily.Interval = 2;
            Assert.Equal(new[] { "2026-03-27 09:00", "2026-03-29 09:00", "2026-03-31 09:00" }, Starts(daily));

            // Every second week (weeks start on Sunday) on Monday and Wednesday, from a Wednesday.
            var weekly = Pattern(RecurrenceType.Weekly, new DateTime(2026, 3, 4), 4);
            weekly.Interval = 2;
            weekly.DayOfWeekMask = DaysOfWeek.Monday | DaysOfWeek.Wednesday;
            Assert.Equal(new[] { "2026-03-04 09:00", "2026-03-16 09:00", "2026-03-18 09:00", "2026-03-30 09:00" }, Starts(weekly));

            // Day 31 falls on the last day of shorter months; the end date bounds the series.
            var monthly = Pattern(RecurrenceType.Monthly, new DateTime(2026, 1, 31), 0);
            monthly.DayOfMonth = 31;
            monthly.PatternEndDate = new DateTime(2026, 4, 30).InTimeZone(Cet);
            Assert.Equal(new[] { "2026-01-31 09:00", "2026-02-28 09:00", "2026-03-31 09:00", "2026-04-30 09:00" }, Starts(monthly));

            var lastFriday = Pattern(RecurrenceType.RelativeMonthly, new DateTime(2026, 1, 1), 2);
            lastFriday.DayOfWeekMask = DaysOfWeek.Friday;
            lastFriday.Instance = 5;
            Assert.Equal(new[] { "2026-01-30 09:00", "2026-02-27 09:00" }, Starts(lastFriday));

            var secondWeekday = Pattern(RecurrenceType.RelativeMonthly, new DateTime(2026, 2, 1), 1);
            secondWeekday.DayOfWeekMask = DaysOfWeek.Weekday;
            secondWeekday.Instance = 2;
            Assert.Equal(new[] { "2026-02-03 09:00" }, Starts(secondWeekday));

            var yearly = Pattern(RecurrenceType.Yearly, new DateTime(2024, 1, 1), 3);
            yearly.Interval = 12;
            yearly.MonthOfYear = 2;
            yearly.DayOfMonth = 29;
            Assert.Equal(new[] { "2024-02-29 09:00", "2025-02-28 09:00", "2026-02-28 09:00" }, Starts(yearly));

            var firstMondayOfSeptember = Pattern(RecurrenceType.RelativeYearly, new DateTime(2026, 9, 8), 2);
            firstMondayOfSeptember.Interval = 12;
            firstMondayOfSeptember.MonthOfYear = 9;
            firstMondayOfSeptember.DayOfWeekMask = DaysOfWeek.Monday;
            firstMondayOfSeptember.Instance = 1;
            Assert.Equal(new[] { "2027-09-06 09:00", "2028-09-04 09:00" }, Starts(firstMondayOfSeptember));

            var infinite = Pattern(RecurrenceType.Daily, new DateTime(2026, 3, 27), 0);
            infinite.IsInfiniteRecurrence = true;
            Assert.Equal(1000, new OutlookRecurrencePatternParser().ParseRecurrence(infinite, true).Take(1000).Count());

            // Neither a count nor an end date: nothing to expand.
            Assert.Empty(Starts(Pattern(RecurrenceType.Daily, new DateTime(2026, 3, 27), 0)));
        }

        [Fact]
        public void Occurrences_KeepLocalTimeAcrossDstAndApplyExceptions()
        {
            var recurrence = Pattern(RecurrenceType.Daily, new DateTime(2026, 3, 28), 4);
            var moved = new DateTime(2026, 3, 30, 9, 0, 0).InTimeZone(Cet);
            var deleted = new DateTime(2026, 3, 29, 9, 0, 0).InTimeZone(Cet);
            recurrence.Exceptions = new[]
            {
                new AppointmentOccurrenceDescriptor { IsException = true, IsDeleted = true, OriginalStartTime = deleted, Period = new DateTimeRangeWithZone(deleted, deleted.Add(TimeSpan.FromHours(1))) },
                new AppointmentOccurrenceDescriptor { IsException = true, OriginalStartTime = moved, Subject = "Moved",
                    Period = new DateTimeRangeWithZone(moved.Add(TimeSpan.FromDays(1.5)), moved.Add(TimeSpan.FromDays(1.5) + TimeSpan.FromHours(1))) }
            };

            Assert.Equal(new[] { "2026-03-28 09:00", "2026-03-31 09:00", "2026-03-31 21:00" }, Starts(recurrence, false));

            var appointment = new AppointmentDescriptor
            {
                Id = new AppointmentId { GlobalAppointmentId = "040000008200E00074C5B7101A82E00800000000AA" },
                Definition = new AppointmentDefinition { Subject = "Standup", Period = new DateTimeRangeWithZone(recurrence.PatternStartDate, recurrence.PatternStartDate) },
                Recurrence = recurrence
            };
            var occurrences = appointment.GetOccurrences().ToArray();

            // 09:00 local stays 09:00 local while UTC moves by the summer time hour.
            Assert.Equal(new[] { 8, 7, 7, 7 }, occurrences.Select(x => x.OriginalStartTime.UtcTime.Hour));
            Assert.Equal(new[] { "Standup", null, "Moved", "Standup" }, occurrences.Select(x => x.Subject));
            Assert.True(occurrences[1].IsDeleted);
            Assert.Equal(moved, occurrences[2].GetAppointmentId(appointment).OriginalOccurrenceStartTime);
        }

        [Fact]
        public void DateTimeWithZone_ArithmeticAcrossDstChange()
        {
            var saturday = new DateTime(2026, 3, 28, 9, 0, 0).InTimeZone(Cet);

            // Elapsed time: a day later the local clock shows an hour more.
            Assert.Equal(new DateTime(2026, 3, 29, 10, 0, 0), saturday.Add(TimeSpan.FromDays(1)).LocalTime);
            Assert.Equal(new DateTime(2026, 3, 28, 8, 0, 0), saturday.UtcTime);
            Assert.Equal(new DateTime(2026, 3, 30, 7, 0, 0), new DateTime(2026, 3, 30, 9, 0, 0).InTimeZone(Cet).UtcTime);

            // 02:30 does not exist on the change night and is read with winter time.
            Assert.Equal(new DateTime(2026, 3, 29, 3, 30, 0), new DateTime(2026, 3, 29, 2, 30, 0).InTimeZone(Cet).LocalTime);

            // Equality is by instant; the zone only changes the local view.
            var utcView = DateTimeWithZone.FromUtc(saturday.UtcTime, TimeZoneInfo.Utc);
            Assert.True(saturday == utcView);
            Assert.Equal(new DateTime(2026, 3, 28, 8, 0, 0), utcView.LocalTime);

            var range = new DateTimeRangeWithZone(saturday, new DateTime(2026, 3, 29, 9, 0, 0).InTimeZone(Cet));
            Assert.Equal(23 * 60, range.Duration);
            Assert.Equal(new DateTimeRange(new DateTime(2026, 3, 28, 9, 0, 0), new DateTime(2026, 3, 29, 9, 0, 0)), range.ToLocalRange());
        }

        [Fact]
        public void Descriptors_RoundTripThroughJson()
        {
            var zone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
            var start = new DateTime(2026, 6, 1, 9, 0, 0).InTimeZone(zone);
            ParticipantResponseType declined = MeetingResponseType.Decline;
            var participants = new[]
            {
                new ParticipantDescriptor { SmtpAddress = "a@example.com", ResponseType = ParticipantResponseType.Organizer, IsExchangeResource = false },
                new ParticipantDescriptor { ExchangeAddress = "/o=x/cn=b", ResponseType = declined, InvitationHasBeenSent = true }
            };
            var recurrence = Pattern(RecurrenceType.RelativeMonthly, start.LocalTime.Date, 3, zone);
            recurrence.DayOfWeekMask = DaysOfWeek.Weekday;
            recurrence.Instance = 5;
            recurrence.PatternEndDate = new DateTime(2026, 12, 31).InTimeZone(zone);
            recurrence.Exceptions = new[]
            {
                new AppointmentOccurrenceDescriptor { IsException = true, OriginalStartTime = start, Period = new DateTimeRangeWithZone(start, start.Add(TimeSpan.FromHours(2))), Participants = participants, SequenceNumber = 2 }
            };
            var descriptor = new AppointmentDescriptor
            {
                Id = new AppointmentId { ApplicationGuid = Guid.NewGuid(), EntryId = "AAMk", GlobalAppointmentId = "0400", OriginalOccurrenceStartTime = start },
                Definition = new AppointmentDefinition { Subject = "Review", IsPublic = true, SequenceNumber = 1, Participants = participants, Period = new DateTimeRangeWithZone(start, start.Add(TimeSpan.FromHours(1))) },
                Owner = participants[0],
                Recurrence = recurrence,
                ParentEntryId = "calendar",
                IsMeetingInvitation = true,
                IsOccurrence = true,
                IsInferred = true
            };

            var clone = RoundTrip(descriptor);
            Assert.Equal(start.UtcTime, clone.Id.OriginalOccurrenceStartTime.Value.UtcTime);
            Assert.Equal(zone.Id, clone.Recurrence.StartTime.TimeZone.Id);
            Assert.Equal(new TimeSpan(9, 0, 0), clone.Recurrence.StartTime.LocalTime.TimeOfDay);
            Assert.Equal(ParticipantResponseType.Declined, clone.Recurrence.Exceptions[0].Participants[1].ResponseType);
            Assert.Equal(start.Add(TimeSpan.FromHours(2)), clone.Recurrence.Exceptions[0].Period.End);
            Assert.Equal(DaysOfWeek.Weekday, clone.Recurrence.DayOfWeekMask);

            RoundTrip(new FreeBusyDescriptor { FreeBusyRange = descriptor.Period, FreeBusyString = "0222", FreeBusyWasLoaded = true, MinutesBlock = 15 });
            Assert.Equal("/o=x/cn=b", RoundTrip(new MeetingMetaData { Id = 7, ICalUid = "0400", StartUtc = start.UtcTime, Participants = { participants[1] } }).Participants.Single().ExchangeAddress);
            RoundTrip(new SyncRequestMessage { PrincipalId = 3, Request = new SyncRequest { Appointment = descriptor, Action = SyncAction.Delete } });
        }

        [Fact]
        public void IsInSyncWith_ComparesDeletionParticipantsDeclinesTimesSubjectAndPrivacy()
        {
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);
            var organizer = new ParticipantDescriptor { SmtpAddress = "org@example.com", ResponseType = ParticipantResponseType.Organizer };
            var invitee = new ParticipantDescriptor { ExchangeAddress = "/o=x/cn=b", ResponseType = ParticipantResponseType.Declined };
            var appointment = AppointmentInstance.Create(new AppointmentDescriptor
            {
                Id = new AppointmentId { GlobalAppointmentId = "0400" },
                Owner = organizer,
                Definition = new AppointmentDefinition { Subject = "Review", IsPublic = true, Participants = new[] { organizer, invitee }, Period = DateTimeRangeWithZone.FromUtc(start, start.AddHours(1), Cet) }
            });
            var organizerOnly = AppointmentInstance.Create(new AppointmentDescriptor
            {
                Id = new AppointmentId { GlobalAppointmentId = "0401" },
                Owner = organizer,
                Definition = new AppointmentDefinition { Subject = "Review", IsPublic = true, Participants = new[] { organizer }, Period = DateTimeRangeWithZone.FromUtc(start, start.AddHours(1), Cet) }
            });
            Func<ParticipantDescriptor[], MeetingMetaData> meeting = participants =>
            {
                var result = new MeetingMetaData { OrganizerSmtpAddress = "org@example.com", Subject = "Review", StartUtc = start, EndUtc = start.AddHours(1) };
                result.Participants.AddRange(participants);
                return result;
            };
            var declinedInvitee = new ParticipantDescriptor { ExchangeAddress = "/o=x/cn=b", ResponseType = ParticipantResponseType.Declined };

            Assert.True(meeting(new[] { organizer, declinedInvitee }).IsInSyncWith(appointment));
            Assert.True(meeting(new ParticipantDescriptor[0]).IsInSyncWith(organizerOnly));

            var otherOrganizer = meeting(new ParticipantDescriptor[0]);
            otherOrganizer.OrganizerSmtpAddress = "other@example.com";
            var deleted = meeting(new[] { organizer, declinedInvitee });
            deleted.IsDeleted = true;
            var moved = meeting(new[] { organizer, declinedInvitee });
            moved.EndUtc = start.AddHours(2);
            var renamed = meeting(new[] { organizer, declinedInvitee });
            renamed.Subject = "Other";
            var madePrivate = meeting(new[] { organizer, declinedInvitee });
            madePrivate.IsPrivate = true;
            var outOfSync = new[]
            {
                otherOrganizer, deleted, moved, renamed, madePrivate,
                meeting(new[] { organizer }),
                meeting(new[] { organizer, new ParticipantDescriptor { ExchangeAddress = "/o=x/cn=b" } }),
                meeting(new[] { organizer, new ParticipantDescriptor { SmtpAddress = "c@example.com", ResponseType = ParticipantResponseType.Declined } })
            };
            for (var i = 0; i < outOfSync.Length; i++)
            {
                Assert.False(outOfSync[i].IsInSyncWith(i == 0 ? organizerOnly : appointment), "case " + i);
            }
        }

        private static T RoundTrip<T>(T value)
        {
            var json = Serializer.JsonSerialize(value);
            var clone = Serializer.JsonDeserialize<T>(json);
            Assert.Equal(json, Serializer.JsonSerialize(clone));
            return clone;
        }
    }
}
