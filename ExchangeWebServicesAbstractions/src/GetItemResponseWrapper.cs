/*
 * Adapts a GetItemResponse to GetItemResponseBase. The item is wrapped through the service once,
 * at construction, and then cached. Result and the error members are read from the native response
 * on every access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes a GetItemResponse through the base type; the item is wrapped through the service
    /// once, when the wrapper is created.
    /// </summary>
    public class GetItemResponseWrapper : GetItemResponseBase
    {
        private readonly GetItemResponse _response;

        private readonly ItemBase _item;

        public GetItemResponseWrapper(GetItemResponse response, AbstractExchangeServiceWrapper service)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _response = response;
            // The item is wrapped eagerly, so Item returns the same wrapper on each access. Any
            // exception thrown while wrapping surfaces from this constructor rather than from
            // Item.
            _item = service.CreateWrapperFor(response.Item);
        }

        public override ItemBase Item => _item;

        public override ServiceResult Result => _response.Result;

        public override ServiceError ErrorCode => _response.ErrorCode;

        public override string ErrorMessage => _response.ErrorMessage;

        public override IDictionary<string, string> ErrorDetails => _response.ErrorDetails;

        public override Collection<PropertyDefinitionBase> ErrorProperties => _response.ErrorProperties;
    }
}
