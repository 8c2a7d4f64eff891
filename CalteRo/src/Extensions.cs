/*
 * Converts appointment ids to CleanGlobalObjectId and finds appointments by id. It also makes
 * read-only copies of EWS property sets, splits a calendar view into shorter views, and samples
 * attendee availability into an Outlook-style free/busy string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using QuabeLio.Descriptors;
using CalendarView = Microsoft.Exchange.WebServices.Data.CalendarView;

namespace CalteRo
{
    public static class Extensions
    {
        /// <summary>
        /// AsReadOnly depends on this non-public PropertySet field being found by this exact name.
        /// </summary>
        private static readonly FieldInfo PropertySetReadOnlyField =
            typeof(PropertySet).GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);

        // ReSharper disable once InconsistentNaming
        public static CleanGlobalObjectId ToCleanGlobalObjectId(this AppointmentId appointmentId)
        {
            // The cast sends both overloads through one mapping.
            return ToCleanGlobalObjectId((ImmutableAppointmentId) appointmentId);
        }

        public static CleanGlobalObjectId ToCleanGlobalObjectId(this ImmutableAppointmentId appointmentId)
        {
            return new CleanGlobalObjectId
            {
                Id = appointmentId.GlobalAppointmentId,
                OriginalOccurrenceStartTime = appointmentId.OriginalOccurrenceStartTimeUtc,
            };
        }

        public static AppointmentBase FindById(this IEnumerable<AppointmentBase> appointments, ExchangeAppointmentId id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            // A null id throws at once. Otherwise this returns the first appointment that has the
            // id, or null if none does.
            return appointments.FirstOrDefault(appt => appt.HasId(id));
        }

        public static PropertySet AsReadOnly(this PropertySet propertySet)
        {
            // The base set and properties are copied into a new PropertySet, and only the copy is
            // marked read-only, so the source stays editable.
            var readOnlyPropertySet = new PropertySet(propertySet.BasePropertySet, propertySet);
            PropertySetReadOnlyField.SetValue(readOnlyPropertySet, true);

            return readOnlyPropertySet;
        }

        public static IEnumerable<CalendarView> Split(this CalendarView view, int maxDays)
        {
            // Each sub-view keeps the item limit, property set and traversal of the original; only
            // the dates change. The views are built lazily as the result is enumerated.
            var ranges = new DateTimeRange(view.StartDate, view.EndDate).Split(maxDays);
            return ranges.Select(subPeriod =>
            {
                return new CalendarView(subPeriod.Start, subPeriod.End)
                {
                    MaxItemsReturned = view.MaxItemsReturned,
                    PropertySet = view.PropertySet,
                    Traversal = view.Traversal
                };
            });
        }


        public static FreeBusyDescriptor AsFreeBusyDescriptor(this AttendeeAvailabilityBase availability,
            DateTimeRangeWithZone period, int blockSizeInMinutes = 15)
        {
            // blockSizeInMinutes must be positive; zero throws on this division.
            var freeBusy = new System.Text.StringBuilder(period.Duration / blockSizeInMinutes);

            // The status is sampled at the start of each block, one character per block. For
            // example, a one-hour period with 15-minute blocks samples at 0, 15, 30 and 45
            // minutes, giving four characters.
            for (var time = period.StartUtc; time < period.EndUtc; time = time.AddMinutes(blockSizeInMinutes))
            {
                var fbStatus = availability.GetFreeBusyStatusAt(time);
                var outlookFbType = ConvertToOutlookFreeBusyType(fbStatus);

                freeBusy.Append(outlookFbType.IntValue());
            }

            return new FreeBusyDescriptor
            {
                FreeBusyRange = period,
                FreeBusyString = freeBusy.ToString(),
                FreeBusyWasLoaded = true,
                MinutesBlock = blockSizeInMinutes
            };
        }

        /// <summary>
        /// OOF and WorkingElsewhere both become OutOfOffice, and any unlisted status falls back to
        /// NoData.
        /// </summary>
        private static FreeBusyType ConvertToOutlookFreeBusyType(LegacyFreeBusyStatus legacyFreeBusy)
        {
            switch (legacyFreeBusy)
            {
                case LegacyFreeBusyStatus.Free:
                    return FreeBusyType.Free;
                case LegacyFreeBusyStatus.Tentative:
                    return FreeBusyType.Tentative;
                case LegacyFreeBusyStatus.Busy:
                    return FreeBusyType.Busy;
                case LegacyFreeBusyStatus.OOF:
                case LegacyFreeBusyStatus.WorkingElsewhere:
                    return FreeBusyType.OutOfOffice;
                case LegacyFreeBusyStatus.NoData:
                    return FreeBusyType.NoData;
                default:
                    return FreeBusyType.NoData;
            }
        }
    }
}
