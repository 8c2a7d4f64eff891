/*
 * Adapts GetUserAvailabilityResults to GetUserAvailabilityResultsBase. When attendee
 * availabilities are present, they are wrapped once into a ServiceResponseCollectionWrapper.
 * Suggestions pass through from the native results unchanged.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes GetUserAvailabilityResults through the base type; the availabilities are wrapped
    /// once, when the wrapper is created.
    /// </summary>
    public class GetUserAvailabilityResultsWrapper : GetUserAvailabilityResultsBase
    {
        private readonly GetUserAvailabilityResults _results;

        private readonly ServiceResponseCollectionBase<AttendeeAvailabilityBase> _attendeesAvailability;

        public GetUserAvailabilityResultsWrapper(GetUserAvailabilityResults results, AbstractExchangeServiceWrapper service)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _results = results;
            // Null when only suggestions were requested.
            if (results.AttendeesAvailability != null)
                _attendeesAvailability = new ServiceResponseCollectionWrapper<AttendeeAvailabilityBase, AttendeeAvailability>(results.AttendeesAvailability, service);
        }

        /// <summary>
        /// This stays null when the native results had no availabilities, because the constructor
        /// skips wrapping in that case, so callers must check it before enumerating.
        /// </summary>
        public override ServiceResponseCollectionBase<AttendeeAvailabilityBase> AttendeesAvailability => _attendeesAvailability;

        /// <summary>
        /// This is neither wrapped nor cached; each access reads the native results.
        /// </summary>
        public override Collection<Suggestion> Suggestions => _results.Suggestions;
    }
}
