// Stand-in for the EWS Managed API: the internal request types that callers reach only by name
// through reflection, to read a SOAP reply with the API's own parser: GetItem (calendar items become
// Appointments; id, subject, start, end, location, organizer and attendees are read) and FindPeople.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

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
        internal static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        internal static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        internal static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";

        protected SimpleServiceRequestBase(ExchangeService service)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
        }

        internal ExchangeService Service { get; }

        internal abstract string OperationName { get; }

        /// <summary>
        /// Reads the SOAP body of a reply; a SOAP fault, an HTTP error or a reply that is no SOAP
        /// envelope throws ServiceRequestException.
        /// </summary>
        internal object ReadResponse(IEwsHttpWebResponse response)
        {
            HttpStatusCode status;
            string text;
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                status = response.StatusCode;
                text = reader.ReadToEnd();
            }
            XElement body = null;
            try
            {
                body = XDocument.Parse(text).Root?.Element(Soap + "Body");
            }
            catch (XmlException)
            {
            }
            var fault = body?.Element(Soap + "Fault");
            if (fault != null) throw new ServiceRequestException("The request failed. " + (string)fault.Element("faultstring"));
            if (status != HttpStatusCode.OK || body == null) throw new ServiceRequestException("The request failed. The remote server returned " + (int)status + " " + status + " to " + OperationName + ".");
            return ParseResponse(body);
        }

        internal abstract object ParseResponse(XElement body);

        /// <summary>
        /// A response message's ResponseClass, ResponseCode and MessageText.
        /// </summary>
        internal static ServiceResponse ReadResult(XElement message)
        {
            // Any ResponseClass other than Error, Warning included, gives NoError and so Success
            // here, while the library reports a Warning response class as ServiceResult.Warning.
            if ((string)message.Attribute("ResponseClass") != "Error") return new ServiceResponse(ServiceError.NoError, null);
            var code = Enum.TryParse((string)message.Element(Messages + "ResponseCode"), out ServiceError error) ? error : ServiceError.ErrorInternalServerError;
            return new ServiceResponse(code, (string)message.Element(Messages + "MessageText"));
        }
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

        /// <summary>
        /// One GetItemResponse per GetItemResponseMessage; an error one throws when errors are thrown.
        /// </summary>
        internal override object ParseResponse(XElement body)
        {
            var responses = new ServiceResponseCollection<GetItemResponse>();
            foreach (var message in body.Descendants(Messages + "GetItemResponseMessage"))
            {
                var result = ReadResult(message);
                if (result.Result == ServiceResult.Error && ErrorHandlingMode == ServiceErrorHandling.ThrowOnError) throw new ServiceResponseException(result);
                responses.Add(result.Result == ServiceResult.Error ? new GetItemResponse(result.ErrorCode, result.ErrorMessage)
                    : new GetItemResponse(ReadItem(message.Element(Messages + "Items")?.Elements().FirstOrDefault())));
            }
            return responses;
        }

        Item ReadItem(XElement element)
        {
            if (element == null) return null;
            // Only a CalendarItem element gets a typed class here, and any other item, such as a
            // Message or a Contact, becomes a plain Item, whereas the library builds the matching
            // EmailMessage or Contact.
            var item = element.Name == Types + "CalendarItem" ? new Appointment(Service) : new Item(Service);
            var id = element.Element(Types + "ItemId");
            if (id != null) item.SetValue(ItemSchema.Id, new ItemId((string)id.Attribute("Id")) { ChangeKey = (string)id.Attribute("ChangeKey") });
            Read(item, element, "Subject", ItemSchema.Subject, e => (string)e);
            if (!(item is Appointment)) return item;
            // Start and End stay in UTC here, while the library converts the date values it reads
            // into the service's time zone, so the Kind and clock time can differ from the real
            // API.
            Read(item, element, "Start", AppointmentSchema.Start, e => XmlConvert.ToDateTime((string)e, XmlDateTimeSerializationMode.Utc));
            Read(item, element, "End", AppointmentSchema.End, e => XmlConvert.ToDateTime((string)e, XmlDateTimeSerializationMode.Utc));
            Read(item, element, "Location", AppointmentSchema.Location, e => (string)e);
            Read(item, element, "Organizer", AppointmentSchema.Organizer, e => ReadMailbox(e.Element(Types + "Mailbox")));
            Read(item, element, "RequiredAttendees", AppointmentSchema.RequiredAttendees, ReadAttendees);
            Read(item, element, "OptionalAttendees", AppointmentSchema.OptionalAttendees, ReadAttendees);
            Read(item, element, "Resources", AppointmentSchema.Resources, ReadAttendees);
            return item;
        }

        static void Read(Item item, XElement element, string name, PropertyDefinitionBase property, Func<XElement, object> read)
        {
            var child = element.Element(Types + name);
            if (child != null) item.SetValue(property, read(child));
        }

        static EmailAddress ReadMailbox(XElement mailbox)
            => new EmailAddress((string)mailbox?.Element(Types + "Name"), (string)mailbox?.Element(Types + "EmailAddress"), (string)mailbox?.Element(Types + "RoutingType"));

        static AttendeeCollection ReadAttendees(XElement attendees)
            => new AttendeeCollection(attendees.Elements(Types + "Attendee").Select(a => new Attendee(ReadMailbox(a.Element(Types + "Mailbox")))
            {
                ResponseType = Enum.TryParse((string)a.Element(Types + "ResponseType"), out MeetingResponseType response) ? response : (MeetingResponseType?)null
            }).ToList());
    }

    internal sealed class FindPeopleRequest : SimpleServiceRequestBase
    {
        internal FindPeopleRequest(ExchangeService service) : base(service) { }

        internal override string OperationName => "FindPeople";

        /// <summary>
        /// The personas (id and type) of the FindPeopleResponse; an error one throws.
        /// </summary>
        internal override object ParseResponse(XElement body)
        {
            var message = body.Descendants(Messages + "FindPeopleResponse").FirstOrDefault()
                ?? throw new ServiceRequestException("The response received from the service didn't contain a FindPeople response.");
            var result = ReadResult(message);
            if (result.Result == ServiceResult.Error) throw new ServiceResponseException(result);
            var results = new FindPeopleResults { TotalCount = (int?)message.Element(Messages + "TotalNumberOfPeopleInView") ?? 0 };
            foreach (var element in message.Elements(Messages + "People").Elements(Types + "Persona"))
            {
                var persona = new Persona(Service) { PersonaType = (string)element.Element(Types + "PersonaType") };
                persona.SetValue(ItemSchema.Id, new ItemId((string)element.Element(Types + "PersonaId")?.Attribute("Id")));
                results.Personas.Add(persona);
            }
            return new FindPeopleResponse(results);
        }
    }
}
