// Stand-in for the EWS Managed API: the availability request's attendee and time window, and request
// parameters and results of operations the project only forwards (availability options, delegates,
// rules, conversations, eDiscovery, apps, unified groups).
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class AttendeeInfo
    {
        public AttendeeInfo(string smtpAddress) { SmtpAddress = smtpAddress; }

        public string SmtpAddress { get; }
    }

    public sealed class TimeWindow
    {
        public TimeWindow(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
    }

    /// <summary>
    /// AvailabilityOptions has no members here, unlike the library's class, which carries settings
    /// such as the requested free/busy view and the merged free/busy interval.
    /// </summary>
    public sealed class AvailabilityOptions { }
    public sealed class ConversationRequest { }
    public sealed class ConversationResponse { }
    public sealed class FindConversationResults { }
    public sealed class DelegateUser { }
    public sealed class DelegateInformation { }
    public sealed class RuleCollection { }
    public abstract class RuleOperation { }
    public sealed class OofSettings { }
    public sealed class GetUserPhotoResults { }
    public sealed class Person { }
    public sealed class ClientApp { }
    public sealed class StringList : List<string> { }
    public sealed class SetClientExtensionAction { }
    public sealed class MailboxQuery { }
    public sealed class SearchMailboxesParameters { }
    public sealed class SetHoldOnMailboxesParameters { }
    public sealed class GetNonIndexableItemDetailsParameters { }
    public sealed class GetNonIndexableItemStatisticsParameters { }
    public sealed class ClientAccessTokenRequest { }
    public sealed class Flag { }

    public sealed class Conversation : ServiceObject
    {
        internal Conversation(ExchangeService service) : base(service) { }
    }
}

namespace Microsoft.Exchange.WebServices.Data.Groups
{
    public sealed class UnifiedGroupsSet { }
    public sealed class RequestedUnifiedGroupsSet { }
}
