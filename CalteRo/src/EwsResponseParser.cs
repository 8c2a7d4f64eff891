/*
 * Turns a raw GetItem SOAP response string into the abstraction layer's item wrapper without
 * contacting a server. The string is wrapped in a fabricated HTTP 200 response. That response is
 * fed through the EWS library's own response reader, whose request and response types are looked
 * up by name and whose non-public members are called through reflection. The parsed Item is then
 * wrapped by a subclass that has no live service behind it.
 */
using System;
using System.Net;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions;
using SyreTor.Reflection;
using Tallerel.Net.Testing;

namespace CalteRo
{
    public static class EwsResponseParser
    {
        public static TItem ParseGetItemResponse<TItem>(string soapXmlResponse)
            where TItem : ItemBase
        {
            var httpWebResponse = TestableHttpWebResponse.CreateResponse(HttpStatusCode.OK, soapXmlResponse);

            var exchangeServiceAssembly = typeof(ExchangeService).Assembly;
            var ewsHttpWebResponseType = exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.EwsHttpWebResponse");
            
            var ewsHttpWebResponse = TypeFactory.CreateInstance(ewsHttpWebResponseType, httpWebResponse);

            // The request is built from a new ExchangeService and the ServiceErrorHandling value
            // at index 1 of that enum's values.
            var serviceErrorHandlingValue = Enum.GetValues(exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.ServiceErrorHandling")).GetValue(1);
            var getItemRequest = TypeFactory.CreateInstance(exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.GetItemRequest"), new ExchangeService(), serviceErrorHandlingValue);
            var itemIds = getItemRequest.GetType().GetProperty("ItemIds").GetValue(getItemRequest);
            // ItemIds.Add is found with non-public binding flags and given a single placeholder
            // ItemId; the request also gets an IdOnly property set before ReadResponse is invoked
            // on it.
            itemIds.GetType().GetMethod("Add", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(ItemId) }, null).Invoke(itemIds, new[] { new ItemId("Not important") });
            getItemRequest.GetType().GetProperty("PropertySet").SetValue(getItemRequest, new PropertySet(BasePropertySet.IdOnly));

            var serviceResponseCollection = (ServiceResponseCollection<GetItemResponse>)exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.SimpleServiceRequestBase").GetMethod("ReadResponse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.IEwsHttpWebResponse") }, null).Invoke(getItemRequest, new[] { ewsHttpWebResponse });

            var exchangeService = new NullExchangeServiceWrapper();

            // Only the first response in the collection is used. The cast throws
            // InvalidCastException when the wrapper created for the item is not a TItem.
            return (TItem)exchangeService.CreateWrapper(serviceResponseCollection[0].Item);
        }

        /// <summary>
        /// Exists to reach the protected CreateWrapperFor; any path that needs the underlying
        /// service throws NotSupportedException.
        /// </summary>
        private class NullExchangeServiceWrapper : AbstractExchangeServiceWrapper
        {
            internal ItemBase CreateWrapper(Item item)
            {
                return CreateWrapperFor(item);
            }

            protected override ExchangeService Service
            {
                get { throw new NotSupportedException(); }
            }
        }
    }
}
