// Stand-in for the EWS Managed API: the internal request types that callers reach only by name
// through reflection (reading a recorded SOAP response with the API's own parser).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    internal interface IEwsHttpWebResponse : IDisposable
    {
        HttpStatusCode StatusCode { get; }
        WebHeaderCollection Headers { get; }
        Stream GetResponseStream();
    }

    internal sealed class EwsHttpWebResponse : IEwsHttpWebResponse
    {
        private readonly HttpWebResponse response;

        internal EwsHttpWebResponse(HttpWebResponse response)
        {
            this.response = response ?? throw new ArgumentNullException(nameof(response));
        }

        public HttpStatusCode StatusCode => response.StatusCode;
        public WebHeaderCollection Headers => response.Headers;
        public Stream GetResponseStream() => response.GetResponseStream();
        public void Dispose() => response.Close();
    }

    internal abstract class SimpleServiceRequestBase
    {
        protected SimpleServiceRequestBase(ExchangeService service)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
        }

        internal ExchangeService Service { get; }

        internal abstract string OperationName { get; }

        internal object ReadResponse(IEwsHttpWebResponse response) => Service.NotServed<object>("reading " + OperationName + " responses");
    }

    internal sealed class ItemIdList : List<ItemId>
    {
        internal new void Add(ItemId itemId) => base.Add(itemId);
    }

    internal sealed class GetItemRequest : SimpleServiceRequestBase
    {
        internal GetItemRequest(ExchangeService service, ServiceErrorHandling errorHandlingMode) : base(service)
        {
            ErrorHandlingMode = errorHandlingMode;
        }

        internal override string OperationName => "GetItem";
        internal ServiceErrorHandling ErrorHandlingMode { get; }
        public ItemIdList ItemIds { get; } = new ItemIdList();
        public PropertySet PropertySet { get; set; }
    }

    internal sealed class FindPeopleRequest : SimpleServiceRequestBase
    {
        internal FindPeopleRequest(ExchangeService service) : base(service) { }

        internal override string OperationName => "FindPeople";
    }
}
