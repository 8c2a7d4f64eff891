// Stand-in Exchange store: the folder that plays Exchange (EWS_STANDIN_STORE, default ./exchange).
// A mailbox is a folder named by its SMTP address; each item is one JSON file in a folder named
// after the well-known folder (Calendar, DeletedItems, SentItems); the file name is the item id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Store
{
    internal static class ExchangeStore
    {
        internal const string MailboxSettingsFileName = "Mailbox.json";
        internal const string ServerVersion = "15.1.2176.9";
        internal const string SmtpRoutingType = "SMTP";

        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("EWS_STANDIN_STORE");
                return Path.GetFullPath(string.IsNullOrEmpty(root) ? "exchange" : root);
            }
        }

        public static IEnumerable<StoreMailbox> Mailboxes()
            => Directory.Exists(Root) ? Directory.GetDirectories(Root).Select(d => new StoreMailbox(d)) : Enumerable.Empty<StoreMailbox>();

        /// <summary>
        /// The mailbox whose folder name or one of whose aliases is the address, or null.
        /// </summary>
        public static StoreMailbox FindMailbox(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) return null;
            address = address.Trim();
            if (address.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase)) address = address.Substring(5);
            var mailboxes = Mailboxes().ToList();
            return mailboxes.FirstOrDefault(m => string.Equals(m.Address, address, StringComparison.OrdinalIgnoreCase))
                ?? mailboxes.FirstOrDefault(m => m.Settings.Aliases.Any(a => string.Equals(a, address, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The mailbox a request goes to: the folder's own mailbox if it names one, else the
        /// impersonated user's.
        /// </summary>
        public static StoreMailbox MailboxFor(ExchangeService service, FolderId folderId)
        {
            Served(service);
            var address = folderId?.Mailbox?.Address ?? (folderId?.UniqueId != null ? StoreMailbox.ParseFolderId(folderId.UniqueId).Item1 : null) ?? service.ImpersonatedUserId?.Id;
            if (address == null) throw Error(ServiceError.ErrorNonExistentMailbox, "No mailbox given: the stand-in Exchange needs a folder's mailbox or an impersonated user.");
            return FindMailbox(address) ?? throw Error(ServiceError.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it: " + address);
        }

        /// <summary>
        /// The mailboxes an item id is looked up in: the impersonated user's, else all.
        /// </summary>
        public static IEnumerable<StoreMailbox> MailboxesFor(ExchangeService service)
        {
            Served(service);
            if (service.ImpersonatedUserId == null) return Mailboxes();
            return new[] { MailboxFor(service, null) };
        }

        public static WellKnownFolderName FolderNameOf(FolderId folderId)
            => folderId.FolderName ?? StoreMailbox.ParseFolderId(folderId.UniqueId).Item2;

        public static ServiceResponseException Error(ServiceError errorCode, string message)
            => new ServiceResponseException(new ServiceResponse(errorCode, message));

        /// <summary>
        /// Fills ServerInfo as the first answer from Exchange does.
        /// </summary>
        public static void Served(ExchangeServiceBase service)
        {
            if (service.ServerInfo == null) service.ServerInfo = new ExchangeServerInfo(15, 1, 2176, 9, "V2017_07_11");
        }

        public static T Deserialize<T>(byte[] content) => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(content), jsonSettings);

        /// <summary>
        /// A value in the store's JSON form (enums by name, nulls left out).
        /// </summary>
        public static JToken ToToken(object value) => JToken.FromObject(value, JsonSerializer.Create(jsonSettings));

        /// <summary>
        /// A copy through the store's JSON form, so that items answered from one file share no objects.
        /// </summary>
        public static T Copy<T>(T value) where T : class => value == null ? null : ToToken(value).ToObject<T>(JsonSerializer.Create(jsonSettings));

        public static string VersionOf(byte[] content)
        {
            using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(content), 0, 8).Replace("-", string.Empty);
        }
    }

    internal sealed class StoreMailbox
    {
        StoredMailboxSettings settings;

        public StoreMailbox(string path)
        {
            Path = path;
            Address = System.IO.Path.GetFileName(path);
        }

        public string Path { get; }
        public string Address { get; }

        public StoredMailboxSettings Settings
        {
            get
            {
                if (settings != null) return settings;
                var file = System.IO.Path.Combine(Path, ExchangeStore.MailboxSettingsFileName);
                settings = (File.Exists(file) ? ExchangeStore.Deserialize<StoredMailboxSettings>(File.ReadAllBytes(file)) : null) ?? new StoredMailboxSettings();
                return settings;
            }
        }

        public string DisplayName => Settings.DisplayName ?? Address;

        public string FolderPath(WellKnownFolderName folderName) => System.IO.Path.Combine(Path, folderName.ToString());

        public FolderId FolderId(WellKnownFolderName folderName) => new FolderId(Address + "/" + folderName);

        public static Tuple<string, WellKnownFolderName> ParseFolderId(string uniqueId)
        {
            var i = uniqueId.LastIndexOf('/');
            if (i < 0 || !Enum.TryParse(uniqueId.Substring(i + 1), out WellKnownFolderName name))
                throw ExchangeStore.Error(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store: " + uniqueId);
            return Tuple.Create(uniqueId.Substring(0, i), name);
        }

        public bool IsOwner(string address)
            => string.Equals(address, Address, StringComparison.OrdinalIgnoreCase) || Settings.Aliases.Any(a => string.Equals(a, address, StringComparison.OrdinalIgnoreCase));

        public List<StoreEntry> Entries(WellKnownFolderName folderName)
        {
            var folder = FolderPath(folderName);
            if (!Directory.Exists(folder)) return new List<StoreEntry>();
            return Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal).Select(f => new StoreEntry(this, folderName, f)).ToList();
        }

        public StoreEntry Find(string id, params WellKnownFolderName[] folderNames)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) return null;
            return folderNames.Select(f => System.IO.Path.Combine(FolderPath(f), id + ".json")).Where(File.Exists)
                .Select(p => new StoreEntry(this, (WellKnownFolderName)Enum.Parse(typeof(WellKnownFolderName), System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(p))), p))
                .FirstOrDefault();
        }
    }

    /// <summary>
    /// One item file as read once: its id, folder, version (a hash of its content) and item.
    /// </summary>
    internal sealed class StoreEntry
    {
        readonly byte[] content;
        StoredItem item;
        bool isCorrupt;

        public StoreEntry(StoreMailbox mailbox, WellKnownFolderName folderName, string path)
        {
            Mailbox = mailbox;
            FolderName = folderName;
            Path = path;
            Id = System.IO.Path.GetFileNameWithoutExtension(path);
            try
            {
                // Read without blocking a writer: the poller must not make an edit of the file fail.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    content = buffer.ToArray();
                }
                LastModifiedTime = File.GetLastWriteTimeUtc(path);
            }
            catch (IOException)
            {
                content = new byte[0];
            }
            Version = ExchangeStore.VersionOf(content);
        }

        public StoreMailbox Mailbox { get; }
        public WellKnownFolderName FolderName { get; }
        public string Path { get; }
        public string Id { get; }
        public string Version { get; }
        public DateTime LastModifiedTime { get; }

        /// <summary>
        /// The parsed item, or null when the file does not hold one.
        /// </summary>
        public StoredItem Item
        {
            get
            {
                if (item != null || isCorrupt) return item;
                try
                {
                    item = ExchangeStore.Deserialize<StoredItem>(content);
                }
                catch (JsonException)
                {
                }
                isCorrupt = item == null;
                return item;
            }
        }

        public bool IsMessage => Item?.ItemClass != null && Item.ItemClass.StartsWith("IPM.Schedule.Meeting.", StringComparison.OrdinalIgnoreCase);
    }
}
