// Stand-in Exchange store: EWS tracing. While a service's TraceEnabled holds, each operation the
// store performs is traced to the service's TraceListener twice: "EwsRequest" with the operation
// and its arguments, and "EwsResponse" with its outcome, each a small SOAP envelope in the trace
// text <Trace Tag="..." Tid="..." Time="...">envelope</Trace>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using static Microsoft.Exchange.WebServices.Data.SimpleServiceRequestBase;

namespace Microsoft.Exchange.WebServices.Store
{
    internal static class StoreTrace
    {
        static readonly XNamespace errors = "http://schemas.microsoft.com/exchange/services/2006/errors";

        static readonly Dictionary<XNamespace, string> prefixes = new Dictionary<XNamespace, string>
        {
            { Soap, "s" }, { Messages, "m" }, { Types, "t" }, { errors, "e" }
        };

        /// <summary>
        /// Performs the operation, traced as its request (an element per argument: the public
        /// properties of <paramref name="arguments"/>) and its response: a response message with
        /// the class and code of each service response the result holds (of the result itself
        /// otherwise), followed by <paramref name="content"/>; or a SOAP fault with the error.
        /// </summary>
        public static T Call<T>(ExchangeServiceBase service, string operation, object arguments, Func<T> perform, params XElement[] content)
        {
            Trace(service, TraceFlags.EwsRequest, () => Request(service, operation, arguments));
            T result;
            try
            {
                result = perform();
            }
            catch (Exception e)
            {
                Trace(service, TraceFlags.EwsResponse, () => Envelope(null, Fault(e)));
                throw;
            }
            Trace(service, TraceFlags.EwsResponse, () => Envelope(null, Response(operation, result, content)));
            return result;
        }

        public static void Call(ExchangeServiceBase service, string operation, object arguments, Action perform)
            => Call<object>(service, operation, arguments, () => { perform(); return null; });

        static void Trace(ExchangeServiceBase service, TraceFlags flag, Func<XElement> envelope)
        {
            if (!service.TraceEnabled || service.TraceListener == null || (service.TraceFlags & flag) == 0) return;
            service.TraceListener.Trace(flag.ToString(), "<Trace Tag=\"" + flag + "\" Tid=\"" + Thread.CurrentThread.ManagedThreadId
                + "\" Time=\"" + DateTime.UtcNow.ToString("u", CultureInfo.InvariantCulture) + "\">" + envelope().ToString(SaveOptions.DisableFormatting) + "</Trace>");
        }

        static XElement Envelope(XElement header, XElement body)
        {
            var envelope = new XElement(Soap + "Envelope", header, new XElement(Soap + "Body", body));
            foreach (var ns in envelope.DescendantsAndSelf().Select(e => e.Name.Namespace).Where(prefixes.ContainsKey).Distinct().ToList())
                envelope.Add(new XAttribute(XNamespace.Xmlns + prefixes[ns], ns));
            return envelope;
        }

        static XElement Request(ExchangeServiceBase service, string operation, object arguments)
        {
            var impersonated = (service as ExchangeService)?.ImpersonatedUserId;
            var header = new XElement(Soap + "Header", new XElement(Types + "RequestServerVersion", new XAttribute("Version", service.RequestedServerVersion)),
                impersonated == null ? null : new XElement(Types + "ExchangeImpersonation", new XElement(Types + "ConnectingSID", new XElement(Types + impersonated.IdType.ToString(), impersonated.Id))));
            return Envelope(header, new XElement(Messages + operation,
                arguments.GetType().GetProperties().Select(p => Element(Messages + p.Name, p.GetValue(arguments)))));
        }

        /// <summary>
        /// A value as an element: text as its text, a collection as an element per member, any
        /// other object as its text properties' attributes.
        /// </summary>
        static XElement Element(XName name, object value)
        {
            if (value == null) return null;
            if (IsText(value)) return new XElement(name, Text(value));
            if (value is IEnumerable values) return new XElement(name, values.Cast<object>().Where(v => v != null).Select(v => Element(Types + XmlConvert.EncodeLocalName(v.GetType().Name), v)));
            return new XElement(name, value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => new { p.Name, Value = p.GetValue(value) }).Where(p => p.Value != null && IsText(p.Value))
                .Select(p => new XAttribute(p.Name, Text(p.Value))));
        }

        static bool IsText(object value)
            => value is string || value is IFormattable || value.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object);

        static string Text(object value)
            => value is DateTime time ? time.ToString("o", CultureInfo.InvariantCulture)
             : value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();

        static XElement Response(string operation, object result, XElement[] content)
        {
            var responses = (result as IEnumerable)?.Cast<object>().Where(r => r is ServiceResponse || r is AutodiscoverResponse).ToList();
            if (responses == null || responses.Count == 0) responses = new List<object> { result };
            return new XElement(Messages + (operation + "Response"), new XElement(Messages + "ResponseMessages", responses.Select(r =>
            {
                var service = r as ServiceResponse;
                var autodiscover = r as AutodiscoverResponse;
                var code = service?.ErrorCode.ToString() ?? autodiscover?.ErrorCode.ToString() ?? ServiceError.NoError.ToString();
                var responseClass = service?.Result.ToString() ?? (autodiscover == null || autodiscover.ErrorCode == AutodiscoverErrorCode.NoError ? ServiceResult.Success : ServiceResult.Error).ToString();
                var message = service?.ErrorMessage ?? autodiscover?.ErrorMessage;
                return new XElement(Messages + (operation + "ResponseMessage"), new XAttribute("ResponseClass", responseClass),
                    string.IsNullOrEmpty(message) ? null : new XElement(Messages + "MessageText", message),
                    new XElement(Messages + "ResponseCode", code), content);
            })));
        }

        /// <summary>
        /// The error as a SOAP fault; an Exchange error code goes into the detail's ResponseCode.
        /// </summary>
        static XElement Fault(Exception e)
        {
            var code = (e as ServiceResponseException)?.ErrorCode.ToString() ?? (e as AutodiscoverResponseException)?.ErrorCode.ToString();
            return new XElement(Soap + "Fault",
                new XElement("faultcode", code == null ? "s:Server" : "e:" + code),
                new XElement("faultstring", e.Message),
                code == null ? null : new XElement("detail", new XElement(errors + "ResponseCode", code), new XElement(errors + "Message", e.Message)));
        }
    }
}
