/*
 * Wraps a GUID that identifies an address list; the string constructor parses through new Guid,
 * which throws on malformed text.
 */
using System;

namespace CalteRo
{
    public class AddressListId
    {
        private readonly Guid _guid;

        public Guid Guid
        {
            get { return _guid; }
        }

        public AddressListId(string guid) : this(new Guid(guid))
        {
        }

        public AddressListId(Guid guid)
        {
            _guid = guid;
        }
    }
}
