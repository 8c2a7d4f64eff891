using System;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Outlook's day-of-week bits; Day, Weekday and WeekendDay are their unions.
    /// </summary>
    [Flags]
    public enum DaysOfWeek
    {
        None = 0,
        Sunday = 0x01,
        Monday = 0x02,
        Tuesday = 0x04,
        Wednesday = 0x08,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40,
        Weekday = Monday | Tuesday | Wednesday | Thursday | Friday,
        WeekendDay = Saturday | Sunday,
        Day = Weekday | WeekendDay
    }
}
