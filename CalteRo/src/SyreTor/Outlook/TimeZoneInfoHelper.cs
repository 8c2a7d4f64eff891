using System;
using System.Linq;

namespace SyreTor.Outlook
{
    public static class TimeZoneInfoHelper
    {
        /// <summary>
        /// Looks a system zone up by id, then by display or standard name (as Exchange 2007 gives
        /// it); null when none matches.
        /// </summary>
        public static TimeZoneInfo FindSystemTimeZoneByIdOrDisplayName(string idOrDisplayName)
        {
            if (string.IsNullOrEmpty(idOrDisplayName))
            {
                return null;
            }

            if (idOrDisplayName == TimeZoneInfo.Utc.Id)
            {
                return TimeZoneInfo.Utc;
            }

            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(idOrDisplayName);
            }
            catch (TimeZoneNotFoundException)
            {
            }
            catch (InvalidTimeZoneException)
            {
            }

            return TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(x => x.DisplayName == idOrDisplayName || x.StandardName == idOrDisplayName);
        }

        /// <summary>
        /// The system zone with the same id, name or, failing those, the same rules, so that
        /// conversions use the machine's own rules. Throws TimeZoneNotFoundException when there is
        /// none.
        /// </summary>
        public static TimeZoneInfo FindAsSystemTimeZone(TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                throw new ArgumentNullException(nameof(timeZone));
            }

            var systemTimeZone = FindSystemTimeZoneByIdOrDisplayName(timeZone.Id)
                ?? FindSystemTimeZoneByIdOrDisplayName(timeZone.StandardName)
                ?? TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(x => x.HasSameRules(timeZone));
            if (systemTimeZone == null)
            {
                throw new TimeZoneNotFoundException("No system time zone matches '" + timeZone.Id + "'");
            }

            return systemTimeZone;
        }
    }
}
