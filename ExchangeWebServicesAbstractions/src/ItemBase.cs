using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// The base abstraction of an EWS item. Use <see cref="AbstractExchangeServiceWrapper.CreateWrapperFor(Item)"/>
    /// to wrap a real Item.
    /// </summary>
    public abstract class ItemBase : ServiceObjectBase
    {
        /// <summary>
        /// Gets the id of the item.
        /// </summary>
        public virtual ItemId Id { get; }

        /// <summary>
        /// Gets the id of the folder holding the item.
        /// </summary>
        public virtual FolderId ParentFolderId { get; }

        /// <summary>
        /// Gets the message class of the item, e.g. IPM.Appointment.
        /// </summary>
        public virtual string ItemClass { get; }

        /// <summary>
        /// Gets or sets the subject of the item.
        /// </summary>
        public virtual string Subject
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the sensitivity of the item.
        /// </summary>
        public virtual Sensitivity Sensitivity
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the time the item was created.
        /// </summary>
        public virtual DateTime DateTimeCreated { get; }

        /// <summary>
        /// Gets the time the item was last modified.
        /// </summary>
        public virtual DateTime LastModifiedTime { get; }

        /// <summary>
        /// Saves a new item in the default folder for its type.
        /// </summary>
        public virtual void Save()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves a new item in the specified folder.
        /// </summary>
        public virtual void Save(FolderId parentFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves a new item in the specified well-known folder.
        /// </summary>
        public virtual void Save(WellKnownFolderName parentFolderName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Applies the local changes of the item to the store.
        /// </summary>
        public virtual void Update(ConflictResolutionMode conflictResolutionMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Applies the local changes of the item to the store, optionally suppressing read receipts.
        /// </summary>
        public virtual void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        public virtual void Delete(DeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the item, optionally suppressing read receipts.
        /// </summary>
        public virtual void Delete(DeleteMode deleteMode, bool suppressReadReceipts)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the item into the specified folder and returns the copy.
        /// </summary>
        public virtual ItemBase Copy(FolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the item into the specified well-known folder and returns the copy.
        /// </summary>
        public virtual ItemBase Copy(WellKnownFolderName destinationFolderName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Moves the item into the specified folder and returns the moved item.
        /// </summary>
        public virtual ItemBase Move(FolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Moves the item into the specified well-known folder and returns the moved item.
        /// </summary>
        public virtual ItemBase Move(WellKnownFolderName destinationFolderName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the value of an extended property; the change is sent on Save or Update.
        /// </summary>
        public virtual void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Removes an extended property; returns false when the item did not have it.
        /// </summary>
        public virtual bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition)
        {
            throw new NotImplementedException();
        }
    }
}
