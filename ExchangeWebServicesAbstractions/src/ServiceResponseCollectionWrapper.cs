using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes a ServiceResponseCollection through the base type; the responses are wrapped once,
    /// when the wrapper is created. Only GetItemResponse and AttendeeAvailability responses have
    /// wrappers; any other type of response throws NotSupportedException.
    /// </summary>
    /// <typeparam name="TBase">The type the responses are exposed as.</typeparam>
    /// <typeparam name="TNative">The type of the responses.</typeparam>
    public class ServiceResponseCollectionWrapper<TBase, TNative> : ServiceResponseCollectionBase<TBase>
        where TBase : ServiceResponseBase
        where TNative : ServiceResponse
    {
        private readonly ServiceResponseCollection<TNative> _responses;

        private readonly Collection<TBase> _wrappedResponses;

        public ServiceResponseCollectionWrapper(ServiceResponseCollection<TNative> responses, AbstractExchangeServiceWrapper service)
        {
            if (responses == null) throw new ArgumentNullException(nameof(responses));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _responses = responses;
            _wrappedResponses = new Collection<TBase>(responses.Select(x => Wrap(x, service)).ToList());
        }

        private static TBase Wrap(TNative response, AbstractExchangeServiceWrapper service)
        {
            var getItemResponse = response as GetItemResponse;
            if (getItemResponse != null) return (TBase)(ServiceResponseBase)new GetItemResponseWrapper(getItemResponse, service);

            var attendeeAvailability = response as AttendeeAvailability;
            if (attendeeAvailability != null) return (TBase)(ServiceResponseBase)new AttendeeAvailabilityWrapper(attendeeAvailability);

            throw new NotSupportedException("No wrapper for " + response.GetType().Name);
        }

        public override int Count => _wrappedResponses.Count;

        public override TBase this[int index] => _wrappedResponses[index];

        public override ServiceResult OverallResult => _responses.OverallResult;

        public override IEnumerator<TBase> GetEnumerator()
        {
            return _wrappedResponses.GetEnumerator();
        }
    }
}
