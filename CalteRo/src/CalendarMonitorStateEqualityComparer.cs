/*
 * Compares monitor states by account: two states are equal only when both are non-null and their
 * Accounts are equal, so two nulls are unequal. Hashing uses the lowercased SmtpAddress.
 */
using System;
using System.Collections.Generic;

namespace CalteRo
{
    public class CalendarMonitorStateEqualityComparer : IEqualityComparer<CalendarMonitorState>
    {
        public bool Equals(CalendarMonitorState x, CalendarMonitorState y)
        {
            return x != null && y != null && x.Account.Equals(y.Account);
        }

        public int GetHashCode(CalendarMonitorState obj)
        {
            return obj.SmtpAddress.ToLowerInvariant().GetHashCode();
        }

        public static readonly CalendarMonitorStateEqualityComparer Instance = new CalendarMonitorStateEqualityComparer();
    }
}
