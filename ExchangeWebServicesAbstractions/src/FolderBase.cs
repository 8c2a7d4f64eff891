using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a folder of a mailbox. Use <see cref="AbstractExchangeServiceWrapper.CreateWrapperFor(Folder)"/>
    /// to wrap a real Folder.
    /// </summary>
    public abstract class FolderBase : ServiceObjectBase
    {
        /// <summary>
        /// Gets the id of the folder.
        /// </summary>
        public virtual FolderId Id { get; }

        /// <summary>
        /// Gets the display name of the folder.
        /// </summary>
        public virtual string DisplayName { get; }

        /// <summary>
        /// Gets the permissions set on the folder.
        /// </summary>
        public virtual FolderPermissionCollection Permissions { get; }
    }
}
