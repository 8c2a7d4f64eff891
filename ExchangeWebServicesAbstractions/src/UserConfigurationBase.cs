using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a user configuration object (FAI item) stored in a folder.
    /// </summary>
    public abstract class UserConfigurationBase
    {
        /// <summary>
        /// Binds to the user configuration object with the specified name in a folder.
        /// </summary>
        /// <param name="service">The service to use to bind.</param>
        /// <param name="name">The name of the user configuration object.</param>
        /// <param name="parentFolderId">The id of the folder holding the object.</param>
        /// <param name="properties">The parts of the object to load.</param>
        public static UserConfigurationBase Bind(ExchangeBaseService service, string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            return service.Bind(name, parentFolderId, properties);
        }

        /// <summary>
        /// Binds to the user configuration object with the specified name in a well-known folder.
        /// </summary>
        /// <param name="service">The service to use to bind.</param>
        /// <param name="name">The name of the user configuration object.</param>
        /// <param name="parentFolderName">The well-known folder holding the object.</param>
        /// <param name="properties">The parts of the object to load.</param>
        public static UserConfigurationBase Bind(ExchangeBaseService service, string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties)
        {
            return service.Bind(name, parentFolderName, properties);
        }

        /// <summary>
        /// Gets the id of the object; null until it has been saved.
        /// </summary>
        public virtual ItemId ItemId { get; }

        /// <summary>
        /// Gets the dictionary of the object.
        /// </summary>
        public virtual UserConfigurationDictionary Dictionary { get; }

        /// <summary>
        /// Saves a new object under the specified name in a folder.
        /// </summary>
        public virtual void Save(string name, FolderId parentFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves a new object under the specified name in a well-known folder.
        /// </summary>
        public virtual void Save(string name, WellKnownFolderName parentFolderName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Applies the local changes of the object to the store.
        /// </summary>
        public virtual void Update()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the object.
        /// </summary>
        public virtual void Delete()
        {
            throw new NotImplementedException();
        }
    }
}
