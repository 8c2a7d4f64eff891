// Stand-in for the Exchange server's raw HTTP side: the replies, made from the store's mailboxes.
// FindPeople lists them as personas of the one address list (the global address list), OAB.xml names that
// list, and GetFederationInformation answers the domains of their addresses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace ExchangeHttpStandIn
{
    internal sealed class Replies
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        private static readonly XNamespace Autodiscover2010 = "http://schemas.microsoft.com/exchange/2010/Autodiscover";

        /// <summary>The id of the global address list, the only address list.</summary>
        private static readonly Guid GlobalAddressListId = new Guid("5e8a4f3c-2b71-4d09-9c6e-0f1d2a3b4c5d");

        private readonly Store _store;

        public Replies(Store store)
        {
            _store = store;
        }

        /// <summary>
        /// OAB.xml: one OAL, the global address list, whose dn is "/guid=" and the hex of the id's bytes.
        /// </summary>
        public XDocument OfflineAddressBook()
        {
            var dn = "/guid=" + BitConverter.ToString(GlobalAddressListId.ToByteArray()).Replace("-", string.Empty);
            // The OAL element here names the list only; real OAB.xml also lists the address book
            // files that can be downloaded for each OAL.
            return new XDocument(new XElement("OAB",
                new XElement("OAL", new XAttribute("id", GlobalAddressListId), new XAttribute("dn", dn), new XAttribute("name", @"\Global Address List"))));
        }

        public XDocument Ews(XDocument request)
        {
            var operation = Operation(request);
            // Any EWS operation other than FindPeople gets an HTTP 500 SOAP fault here, whereas
            // real Exchange also serves operations such as GetItem and FindItem.
            if (operation?.Name != Messages + "FindPeople") throw new NotSupportedException($"The stand-in Exchange does not serve {operation?.Name.LocalName ?? "this request"} over HTTP");
            return Envelope(FindPeople(operation));
        }

        public XDocument Autodiscover(XDocument request)
        {
            var operation = Operation(request);
            if (operation?.Name != Autodiscover2010 + "GetFederationInformationRequestMessage") throw new NotSupportedException($"The stand-in Autodiscover does not serve {operation?.Name.LocalName ?? "this request"} over HTTP");
            return Envelope(GetFederationInformation(((string)operation.Element(Autodiscover2010 + "Request")?.Element(Autodiscover2010 + "Domain"))?.Trim()));
        }

        public static XDocument Fault(string code, string message)
            => Envelope(new XElement(Soap + "Fault", new XElement("faultcode", code), new XElement("faultstring", message)));

        /// <summary>
        /// The page (Offset, MaxEntriesReturned from the beginning) of the mailboxes, as personas; another
        /// address list answers an error.
        /// </summary>
        private XElement FindPeople(XElement request)
        {
            var listId = (string)request.Element(Messages + "ParentFolderId")?.Element(Types + "AddressListId")?.Attribute("Id");
            if (!Guid.TryParse(listId, out var id) || id != GlobalAddressListId)
            {
                return new XElement(Messages + "FindPeopleResponse", new XAttribute("ResponseClass", "Error"),
                    new XElement(Messages + "MessageText", $"The address list {listId} was not found."),
                    new XElement(Messages + "ResponseCode", "ErrorInvalidRequest"));
            }

            var view = request.Element(Messages + "IndexedPageItemView");
            // Paging from the end is refused in this stub, while real Exchange accepts an
            // IndexedPageItemView with BasePoint End for FindPeople.
            if ((string)view?.Attribute("BasePoint") == "End") throw new NotSupportedException("The stand-in Exchange pages people from the beginning only");
            var people = _store.Mailboxes();
            var page = people.Skip((int?)view?.Attribute("Offset") ?? 0).Take((int?)view?.Attribute("MaxEntriesReturned") ?? int.MaxValue);
            return new XElement(Messages + "FindPeopleResponse", new XAttribute("ResponseClass", "Success"),
                new XElement(Messages + "ResponseCode", "NoError"),
                new XElement(Messages + "People", page.Select(m => new XElement(Types + "Persona",
                    new XElement(Types + "PersonaId", new XAttribute("Id", m.Address)),
                    new XElement(Types + "PersonaType", "Person"),
                    new XElement(Types + "DisplayName", m.DisplayName),
                    new XElement(Types + "EmailAddress",
                        new XElement(Types + "Name", m.DisplayName),
                        new XElement(Types + "EmailAddress", m.Address),
                        new XElement(Types + "RoutingType", "SMTP"),
                        new XElement(Types + "MailboxType", "Mailbox"))))),
                new XElement(Messages + "TotalNumberOfPeopleInView", people.Count));
        }

        /// <summary>
        /// The domains of all the mailboxes' addresses and aliases when one of them is the domain asked
        /// for; otherwise InvalidDomain.
        /// </summary>
        private XElement GetFederationInformation(string domain)
        {
            var domains = _store.Mailboxes().SelectMany(m => m.Aliases.Prepend(m.Address))
                .Where(a => a.Contains("@")).Select(a => a.Substring(a.LastIndexOf('@') + 1).ToLowerInvariant())
                .Distinct().OrderBy(d => d, StringComparer.Ordinal).ToList();
            var known = domains.Contains(domain?.ToLowerInvariant());
            return new XElement(Autodiscover2010 + "GetFederationInformationResponseMessage",
                new XElement(Autodiscover2010 + "Response",
                    new XElement(Autodiscover2010 + "ErrorCode", known ? "NoError" : "InvalidDomain"),
                    new XElement(Autodiscover2010 + "ErrorMessage", known ? string.Empty : $"No mailbox has an address in the domain '{domain}'."),
                    known ? new XElement(Autodiscover2010 + "Domains", domains.Select(d => new XElement(Autodiscover2010 + "Domain", d))) : null));
        }

        private static XElement Operation(XDocument request) => request.Root?.Element(Soap + "Body")?.Elements().FirstOrDefault();

        private static XDocument Envelope(XElement body)
            => new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", body)));
    }

    /// <summary>
    /// The store folder: a mailbox is a folder named by its SMTP address, with an optional Mailbox.json
    /// (DisplayName, Aliases). Read on every request.
    /// </summary>
    internal sealed class Store
    {
        public Store(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public string Root { get; }

        public List<Mailbox> Mailboxes()
            => Directory.Exists(Root) ? Directory.GetDirectories(Root).OrderBy(d => d, StringComparer.Ordinal).Select(Mailbox.Read).ToList() : new List<Mailbox>();
    }

    internal sealed class Mailbox
    {
        public string Address { get; set; }
        public string DisplayName { get; set; }
        public List<string> Aliases { get; set; } = new List<string>();

        public static Mailbox Read(string folder)
        {
            var file = Path.Combine(folder, "Mailbox.json");
            var mailbox = (File.Exists(file) ? JsonConvert.DeserializeObject<Mailbox>(File.ReadAllText(file)) : null) ?? new Mailbox();
            mailbox.Address = Path.GetFileName(folder);
            mailbox.DisplayName = mailbox.DisplayName ?? mailbox.Address;
            return mailbox;
        }
    }
}
