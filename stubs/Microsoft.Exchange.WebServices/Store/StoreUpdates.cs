// Stand-in Exchange store: UpdateItem for an item's locations (Location, EnhancedLocation and the
// Locations extended property), written back into the item's JSON file; the next sync sees an Update.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Store
{
    internal static class StoreUpdates
    {
        /// <summary>
        /// The properties an update writes, with the item file's field and its stored form.
        /// </summary>
        static readonly Dictionary<PropertyDefinitionBase, Tuple<string, Func<object, JToken>>> fields = new Dictionary<PropertyDefinitionBase, Tuple<string, Func<object, JToken>>>
        {
            [AppointmentSchema.Location] = Tuple.Create<string, Func<object, JToken>>("Location", value => (string)value),
            [AppointmentSchema.EnhancedLocation] = Tuple.Create<string, Func<object, JToken>>("EnhancedLocation", ExchangeStore.ToToken),
            [StoreItems.Locations] = Tuple.Create<string, Func<object, JToken>>("Locations", value => ParseArray((string)value))
        };

        public static void UpdateItem(Item item)
        {
            if (item.Id == null) throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var other = item.ChangedProperties.FirstOrDefault(p => !fields.ContainsKey(p));
            if (other != null) throw item.Service.NotServedException("UpdateItem of " + other);
            if (StoreRecurrence.TryParseOccurrenceId(item.Id.UniqueId, out _, out _)) throw item.Service.NotServedException("UpdateItem of an occurrence");
            var entry = ExchangeStore.MailboxesFor(item.Service)
                .Select(m => m.Find(item.Id.UniqueId, WellKnownFolderName.Calendar, WellKnownFolderName.DeletedItems, WellKnownFolderName.SentItems))
                .FirstOrDefault(e => e != null) ?? throw StoreItems.NotFound(item.Id.UniqueId);
            StoreItems.RequireItem(entry);
            var stored = JObject.Parse(File.ReadAllText(entry.Path));
            foreach (var property in item.ChangedProperties)
            {
                var field = fields[property];
                Set(stored, field.Item1, item.PropertyBag.TryGetValue(property, out var value) && value != null ? field.Item2(value) : null);
            }
            // The location text is the enhanced location's display name: writing one replaces the other.
            if (item.ChangedProperties.Contains(AppointmentSchema.EnhancedLocation))
                Set(stored, "Location", (item.PropertyBag.TryGetValue(AppointmentSchema.EnhancedLocation, out var enhanced) ? enhanced as EnhancedLocation : null)?.DisplayName);
            else if (item.ChangedProperties.Contains(AppointmentSchema.Location))
                stored.Remove("EnhancedLocation");
            File.WriteAllText(entry.Path, stored.ToString(Formatting.Indented));
            item.ChangedProperties.Clear();
        }

        static void Set(JObject stored, string field, JToken value)
        {
            if (value == null || value.Type == JTokenType.Null) stored.Remove(field);
            else stored[field] = value;
        }

        /// <summary>
        /// A JSON array is stored as such, anything else as the string it is.
        /// </summary>
        static JToken ParseArray(string value)
        {
            try
            {
                return JArray.Parse(value);
            }
            catch (JsonReaderException)
            {
                return value;
            }
        }
    }
}
