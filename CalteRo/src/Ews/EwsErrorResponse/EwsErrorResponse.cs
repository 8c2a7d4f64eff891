/*
 * Turns the body of an EWS error reply, a SOAP envelope, into a small object tree: Envelope, Body,
 * Fault with faultcode, faultstring and detail, and detail's ResponseCode, Message and MessageXml
 * Value with its Name attribute. The extension method takes the response body from an
 * ExcecutedRequestInfo and passes it to the string parser. The parser reads through a reader that
 * reports every namespace as empty, so the plain element names on the classes match the reply's
 * elements. A parse failure is logged and returns null, as does a missing or empty body.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ExchangeWebServicesAbstractions;
using Tallerel;

namespace CalteRo.Ews.EwsErrorResponse
{
    /// <summary>
    /// DTD processing is prohibited and the resolver is cleared, so a document with a DOCTYPE fails
    /// to read and no external entities are fetched.
    /// </summary>
    public class NamespaceIgnorantXmlTextReader : XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(System.IO.TextReader reader) : base(reader)
        {
            DtdProcessing = DtdProcessing.Prohibit;
            XmlResolver = null;
        }

        /// <summary>
        /// An empty namespace for every node lets XmlSerializer match elements declared without a
        /// namespace, such as Envelope and Body, whatever namespace the reply actually uses.
        /// </summary>
        public override string NamespaceURI
        {
            get { return ""; }
        }
    }

    [XmlRoot("Envelope")]
    public class ParsedEwsErrorRequestEnvelope
    {
        [XmlElement("Body")]
        public ParsedEwsErrorResponseBody Body { get; set; }
    }
    public class ParsedEwsErrorResponseBody
    {
        [XmlElement("Fault")]
        public ParsedEwsErrorResponseFault Fault { get; set; }
    }

    public class ParsedEwsErrorResponseDetail
    {
        [XmlElement("ResponseCode")]
        public string ResponseCode { get; set; }

        [XmlElement("Message")]
        public string Message { get; set; }

        [XmlElement("MessageXml")]
        public ParsedEwsErrorResponseDetailMessageXml MessageXml { get; set; }
    }

    public class ParsedEwsErrorResponseDetailMessageXml
    {
        [XmlElement("Value")]
        public ParsedEwsErrorResponseDetailMessageXmlValue Value { get; set; }
    }

    public class ParsedEwsErrorResponseDetailMessageXmlValue
    {
        [XmlText]
        public string Value { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }
    }

    [XmlRoot("Envelope")]
    public class ParsedEwsErrorResponseEnvelope
    {
        [XmlElement("Body")]
        public ParsedEwsErrorResponseBody Body { get; set; }
    }

    public class ParsedEwsErrorResponseFault
    {
        [XmlElement("faultcode")]
        public string FaultCode { get; set; }

        [XmlElement("faultstring")]
        public string FaultString { get; set; }

        [XmlElement("detail")]
        public ParsedEwsErrorResponseDetail Detail { get; set; }
    }

    public static class ExcecutedRequestInfoExtensions
    {
        /// <summary>
        /// Created once and shared by every parse call.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ParsedEwsErrorResponseEnvelope));

        public static ParsedEwsErrorResponseEnvelope ParseEwsErrorResponse(this ExcecutedRequestInfo excecutedRequestInfo)
        {
            // A null request info or a missing response gives a null body, which the parser turns
            // into null.
            return ParseEwsErrorResponseXml(excecutedRequestInfo?.Response?.Body);
        }

        public static ParsedEwsErrorResponseEnvelope ParseEwsErrorResponseXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            try
            {
                // Trimming matters because whitespace before an XML declaration makes the reader
                // fail.
                using (TextReader treader = new StringReader(xml.Trim()))
                {

                    return (ParsedEwsErrorResponseEnvelope)_serializer.Deserialize(new NamespaceIgnorantXmlTextReader(treader));
                }
            }
            catch (Exception ex)
            {
              // Any failure, including a DOCTYPE or a root element other than Envelope, is logged
              // and falls through to return null instead of throwing.
              Log.Error(EwsLogEvents.UnableToParseEwsErrorResponse, "Unable to parse Ews Error Response", ex);
            }
            return null;
        }

    }
}
