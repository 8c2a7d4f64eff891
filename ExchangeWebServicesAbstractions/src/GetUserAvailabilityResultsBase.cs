using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the results of a request for the availability of attendees.
    /// </summary>
    public abstract class GetUserAvailabilityResultsBase
    {
        /// <summary>
        /// Gets the availability of each attendee, in the order the attendees were given.
        /// </summary>
        public virtual ServiceResponseCollectionBase<AttendeeAvailabilityBase> AttendeesAvailability { get; }

        /// <summary>
        /// Gets the suggested meeting times, or null when no suggestions were requested.
        /// </summary>
        public virtual Collection<Suggestion> Suggestions { get; }
    }
}
