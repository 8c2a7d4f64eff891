// Stand-in Exchange store: GetFolder (a mailbox's well-known folder, its permissions from Mailbox.json
// and its creation time from the disk) and the folder's user configuration objects, each one JSON
// file of key/value pairs in the mailbox folder, <mailbox>/<Folder>.<Name>.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Store
{
    internal static class StoreFolders
    {
        /// <summary>
        /// The folder (a CalendarFolder for the Calendar) with the requested properties. Only the
        /// Calendar has permissions: the CalendarPermissions of Mailbox.json.
        /// </summary>
        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            var mailbox = ExchangeStore.MailboxFor(service, id);
            var folderName = ExchangeStore.FolderNameOf(id);
            var path = mailbox.FolderPath(folderName);
            var isCalendar = folderName == WellKnownFolderName.Calendar;
            var permissions = new FolderPermissionCollection();
            // Only the Calendar gets permissions in this stub, so every other folder comes back
            // with an empty permission collection, whereas Exchange returns a permission set for
            // each folder.
            foreach (var permission in isCalendar ? mailbox.Settings.CalendarPermissions : new List<StoredPermission>())
                permissions.Add(new FolderPermission(new UserId(permission.Address) { DisplayName = permission.Name }, permission.PermissionLevel));
            var folder = isCalendar ? new CalendarFolder(service) : new Folder(service);
            StoreItems.Load(folder, propertySet, false, new Dictionary<PropertyDefinitionBase, object>
            {
                [FolderSchema.Id] = mailbox.FolderId(folderName),
                [FolderSchema.DisplayName] = folderName.ToString(),
                [FolderSchema.Permissions] = permissions,
                [StoreItems.PidTagCreationTime] = Directory.GetCreationTimeUtc(Directory.Exists(path) ? path : mailbox.Path)
            });
            return folder;
        }

        /// <summary>
        /// Answers ErrorItemNotFound when the folder has no configuration of that name.
        /// </summary>
        public static UserConfiguration BindUserConfiguration(ExchangeService service, string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            var path = ConfigurationPath(service, name, parentFolderId, out var folderId);
            if (!File.Exists(path)) throw StoreItems.NotFound(name);
            var configuration = new UserConfiguration(service) { Name = name, ParentFolderId = folderId };
            if (properties.HasFlag(UserConfigurationProperties.Id)) configuration.ItemId = new ItemId(Path.GetFileNameWithoutExtension(path));
            if (!properties.HasFlag(UserConfigurationProperties.Dictionary)) return configuration;
            JObject stored;
            try
            {
                stored = JObject.Parse(File.ReadAllText(path));
            }
            catch (JsonException)
            {
                throw ExchangeStore.Error(ServiceError.ErrorItemCorrupt, "The item is corrupt: " + name);
            }
            foreach (var pair in stored) configuration.Dictionary[pair.Key] = ToValue(pair.Value);
            return configuration;
        }

        public static void SaveUserConfiguration(UserConfiguration configuration, string name, FolderId parentFolderId)
        {
            var path = ConfigurationPath(configuration.Service, name, parentFolderId, out var folderId);
            if (File.Exists(path)) throw ExchangeStore.Error(ServiceError.ErrorInvalidOperation, "An object with this name already exists in the folder: " + name);
            Write(configuration, path);
            configuration.Name = name;
            configuration.ParentFolderId = folderId;
            configuration.ItemId = new ItemId(Path.GetFileNameWithoutExtension(path));
        }

        public static void UpdateUserConfiguration(UserConfiguration configuration)
        {
            if (configuration.ParentFolderId == null) throw new ServiceLocalException("This user configuration object has not been saved or bound.");
            var path = ConfigurationPath(configuration.Service, configuration.Name, configuration.ParentFolderId, out _);
            if (!File.Exists(path)) throw StoreItems.NotFound(configuration.Name);
            Write(configuration, path);
        }

        static string ConfigurationPath(ExchangeService service, string name, FolderId parentFolderId, out FolderId folderId)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw ExchangeStore.Error(ServiceError.ErrorInvalidRequest, "The user configuration name is invalid: " + name);
            var mailbox = ExchangeStore.MailboxFor(service, parentFolderId);
            var folderName = ExchangeStore.FolderNameOf(parentFolderId);
            folderId = mailbox.FolderId(folderName);
            return Path.Combine(mailbox.Path, folderName + "." + name + ".json");
        }

        static void Write(UserConfiguration configuration, string path)
        {
            var stored = new JObject();
            foreach (var pair in configuration.Dictionary) stored[Convert.ToString(pair.Key, CultureInfo.InvariantCulture)] = ToToken(pair.Value);
            File.WriteAllText(path, stored.ToString(Formatting.Indented));
        }

        /// <summary>
        /// The value types a dictionary holds: an enum is kept as its number.
        /// </summary>
        static JToken ToToken(object value)
        {
            if (value is Enum) return new JValue(Convert.ToInt32(value, CultureInfo.InvariantCulture));
            if (value is string[] strings) return new JArray(strings);
            if (value == null || value is bool || value is int || value is long || value is string || value is DateTime) return new JValue(value);
            // The values stored here are only null, bool, int, long, string, string[], DateTime
            // and enums (kept as numbers); a byte array, which the EWS user configuration
            // dictionary accepts, is rejected here with a ServiceLocalException.
            throw new ServiceLocalException("The stand-in Exchange does not store a " + value.GetType().Name + " in a user configuration dictionary.");
        }

        static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Array: return token.Select(t => (string)t).ToArray();
                // A long whose value fits in 32 bits is read back here as an int, whereas EWS
                // returns each dictionary value with the Integer32 or Integer64 type it was saved
                // with.
                case JTokenType.Integer: return (long)token >= int.MinValue && (long)token <= int.MaxValue ? (object)(int)token : (long)token;
                default: return ((JValue)token).Value;
            }
        }
    }
}
