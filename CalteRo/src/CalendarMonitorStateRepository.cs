/*
 * Defines the storage contract for per-account calendar monitor state: list all entries, find one
 * by account, save, delete, and check whether an account is suspended.
 */
using System.Collections.Generic;

namespace CalteRo
{
    public abstract class CalendarMonitorStateRepository
    {
        public const string CalendarMonitoringSuspensionConfigurationKey = "SuspendedCalendarMonitors";

        public abstract IEnumerable<CalendarMonitorState> GetAll();
        public abstract CalendarMonitorState FindBy(ExchangeAccount account);
        public abstract void Delete(CalendarMonitorState state);

        public abstract void Save(CalendarMonitorState state);

        public abstract bool IsSuspended(ExchangeAccount account);
    }
}
