/*
 * Wraps each room calendar setting in a value object that remembers its default and whether it was
 * explicitly set, so that only set values are written back to a UserConfigurationDictionary.
 * CalendarConfigurationValue<T> returns its default until Value is assigned.
 * UpdateUserConfiguration then writes the value under a key chosen by the caller, or removes that
 * key when the value is an empty array. Address-list settings resolve their entries into SMTP
 * mailboxes through directory name resolution and expand groups recursively. They must be resolved
 * before their addresses can be queried. The two attributes let a property declare a different
 * dictionary key or opt out of being written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    /// <summary>
    /// Placed on a configuration property to give the dictionary key the property is read from and
    /// written to when that key differs from the property name; a null key throws
    /// ArgumentNullException.
    /// </summary>
    public class CalendarUserConfigurationKeyAttribute : Attribute
    {
        public string Key { get; private set; }

        public CalendarUserConfigurationKeyAttribute(string key)
        {
            if (key == null) throw new ArgumentNullException("key");
            Key = key;
        }
    }

    /// <summary>
    /// Marks a property that UpdateUserConfigurationDictionary skips, so the property is never
    /// written to the user configuration dictionary.
    /// </summary>
    public class NonCalendarUserConfigurationKeyAttribute : Attribute
    {}

    /// <summary>
    /// Base for the setting wrappers; it gives untyped access to the value so that properties with
    /// different T can be written and compared in the same way.
    /// </summary>
    public abstract class CalendarConfigurationValueBase
    {
        /// <summary>
        /// Is true if the current instance has been explicitly set somewhere Outlook would store the value.
        /// Is false if the RoomCalendarConfiguration object was only populated with defaults by the constructor.
        /// </summary>
        public bool IsValueSpecified { get; protected set; }

        protected abstract object GetValue();
        protected abstract Type GetValueType();

        /// <summary>
        /// Unspecified values do nothing here, so any existing entry for the key stays as it is.
        /// For array types, a null or empty array removes the key instead of storing it; for
        /// example, an address list set to new string[0] deletes its key.
        /// </summary>
        internal virtual void UpdateUserConfiguration(string key, UserConfigurationDictionary configurationDictionary)
        {
            if (IsValueSpecified)
            {
                if (GetValueType().IsArray)
                {
                    var array = (Array) GetValue();
                    if (array == null || array.Length == 0)
                    {
                        configurationDictionary.Remove(key);
                        return;
                    }
                }
                configurationDictionary[key] = GetValue();
            }
        }

        /// <summary>
        /// XORs the runtime type's hash with the effective value's hash; a null value hashes as the
        /// type alone.
        /// </summary>
        public override int GetHashCode()
        {
            var value = GetValue();
            var hashCode = GetType().GetHashCode();
            if (value != null) hashCode ^= value.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Compares effective values, so a default and an explicitly set value that are equal count
        /// as equal. The argument may be another wrapper, whose value is unwrapped, or a raw value
        /// such as true. A null argument equals only a wrapper whose value is null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var value = GetValue();
            if (obj == null && value != null) return false;
            var configValueBase = obj as CalendarConfigurationValueBase;
            return Equals(value, configValueBase != null ? configValueBase.GetValue() : obj);
        }
    }

    public class CalendarConfigurationValue<T> : CalendarConfigurationValueBase
    {
        public T DefaultValue { get; private set; }
        /// <summary>
        /// Holds the assigned value; the getter reads it only after IsValueSpecified has been set.
        /// </summary>
        private T _value;

        public T Value
        {
            // Assigning any value marks the setting as specified, even a null value or one equal
            // to the default.
            get { return !IsValueSpecified ? DefaultValue : _value; }
            set { _value = value; IsValueSpecified = true; }
        }

        public CalendarConfigurationValue(T defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Non-string sequences are joined, so {"a","b"} gives "a, b"; a null value gives an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            if (!(Value is string) && (Value is IEnumerable))
                return String.Join(", ", ((IEnumerable) Value).Cast<object>().Select(x => Convert.ToString(x)));
            return Convert.ToString(Value);
        }

        protected override object GetValue()
        {
            return Value;
        }

        protected override Type GetValueType()
        {
            return typeof(T);
        }

        /// <summary>
        /// The wrapper passed in must not be null, or the conversion throws a
        /// NullReferenceException.
        /// </summary>
        public static implicit operator T(CalendarConfigurationValue<T> value)
        {
            return value.Value;
        }

        /// <summary>
        /// Creates a specified value whose DefaultValue is default(T), so assigning a plain T to a
        /// configuration property marks that property as explicitly set.
        /// </summary>
        public static implicit operator CalendarConfigurationValue<T>(T value)
        {
            return new CalendarConfigurationValue<T>(default(T)) { Value = value };
        }
    }

    /// <summary>
    /// Address-list setting whose strings are resolved into mailboxes; ResolvedAddresses and
    /// Includes throw until Resolve has been called.
    /// </summary>
    public class AddressesCalendarConfigurationValue : CalendarConfigurationValue<string[]>
    {
        public bool IsResolved { get; private set; }

        public IEnumerable<EmailAddress> ResolvedAddresses
        {
            get
            {
                if (!IsResolved)
                    throw new InvalidOperationException("Addresses haven't been resolved");
                return _resolvedAddresses;
            }
        }

        // Exposes name resolution object
        private List<EmailAddress> _resolvedAddresses = new List<EmailAddress>();

        // A temporary default value to accomode early instanciation of this class.
        public AddressesCalendarConfigurationValue() : base(new string[0]) {}

        /// <summary>
        /// Matches on the Address text with invariant, case-insensitive comparison against the
        /// resolved list, so Resolve must have run first.
        /// </summary>
        public bool Includes(EmailAddress emailAddress)
        {
            if (emailAddress == null)
                throw new ArgumentNullException("emailAddress");

            return ResolvedAddresses.Any(x => emailAddress.Address.Equals(x.Address, StringComparison.InvariantCultureIgnoreCase));
        }

        internal void Resolve(ExchangeBaseService service)
        {
            if (service == null) throw new ArgumentNullException("service");
            // ToList runs the lazy resolution at once, so every directory lookup happens here. If
            // a lookup throws, the earlier results and IsResolved stay unchanged.
            _resolvedAddresses = ResolveAddresses(service).ToList();
            IsResolved = true;
        }

        private const int MaxNestingLevelOfDistributionlists = 100;
        private IEnumerable<EmailAddress> ResolveAddresses(ExchangeBaseService service)
        {
            if (Value == null || Value.Length == 0)
                yield break;

            foreach (var mailbox in Value)
            {
                // Each entry is looked up in the directory only, and only the first result with
                // SMTP routing is used. Entries without such a result are dropped, and group
                // results are replaced by their expanded members.
                var resolution = service.ResolveName(mailbox, ResolveNameSearchLocation.DirectoryOnly, false).FirstOrDefault(x => x.Mailbox.RoutingType == "SMTP");
                if (resolution != null)
                {
                    if (resolution.Mailbox.MailboxType == MailboxType.PublicGroup || resolution.Mailbox.MailboxType == MailboxType.GroupMailbox)
                    {
                        foreach (var emailAddress in ExpandDistributionList(service, resolution.Mailbox))
                            yield return emailAddress;
                        continue;
                    }
                    yield return resolution.Mailbox;
                }
            }
        }

        /// <summary>
        /// Expands a group into its members eagerly, descending into nested groups. nestingLevel
        /// counts the depth, and root keeps the outermost group for the error message. Members
        /// reached through several groups are added once per path, so duplicates are kept.
        /// </summary>
        private static IEnumerable<EmailAddress> ExpandDistributionList(ExchangeBaseService service, EmailAddress distributionList, int nestingLevel = 0, EmailAddress root = null)
        {
            if (root == null)
                root = distributionList;

            // Guards against endless expansion from groups that contain each other; past 100
            // levels of nested groups this throws.
            if (nestingLevel > MaxNestingLevelOfDistributionlists)
                throw new IndexOutOfRangeException(string.Format("The distribution list '{0}' contained more than {1} nested distribution lists.", root.Address, MaxNestingLevelOfDistributionlists));

            var expandedAddresses = new List<EmailAddress>();
            foreach (var emailAddress in service.ExpandGroup(distributionList))
            {
                if (emailAddress.MailboxType == MailboxType.PublicGroup || emailAddress.MailboxType == MailboxType.GroupMailbox)
                {
                    var members = ExpandDistributionList(service, emailAddress, nestingLevel + 1, root);
                    expandedAddresses.AddRange(members);
                    continue;
                }
                expandedAddresses.Add(emailAddress);
            }
            return expandedAddresses;
        }

        public static implicit operator string[](AddressesCalendarConfigurationValue value)
        {
            return value.Value;
        }

        /// <summary>
        /// A plain string array becomes a specified value, just as with the base conversion.
        /// </summary>
        public static implicit operator AddressesCalendarConfigurationValue(string[] value)
        {
            return new AddressesCalendarConfigurationValue { Value = value };
        }
    }

    /// <summary>
    /// Delegate list that Bind fills from folder permissions; it is not kept in the user
    /// configuration dictionary, so asking it to write itself throws.
    /// </summary>
    public class ResourceDelegatesCalendarConfigurationValue : CalendarConfigurationValue<EmailAddress[]>
    {
        public ResourceDelegatesCalendarConfigurationValue() : base(new EmailAddress[0])
        {}

        internal override void UpdateUserConfiguration(string key, UserConfigurationDictionary configurationDictionary)
        {
            throw new InvalidOperationException("This method shouldn't be invoked, as its configuration value cannot be updated. Moreover, it isn't stored in the calendar's associated UserConfiguration object");
        }
    }
}
