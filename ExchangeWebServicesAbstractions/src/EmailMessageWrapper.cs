/*
 * Presents an EWS Managed API EmailMessage as an EmailMessageBase, so code holding ItemBase can
 * load, edit, save, update, delete, copy and move a message without touching the library type.
 * Each member forwards to the held message. The service wrapper from the constructor answers
 * Service and turns the native items returned by Copy and Move back into ItemBase through
 * CreateWrapperFor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped EmailMessage; the items that Copy and Move return are
    /// wrapped through the service.
    /// </summary>
    public class EmailMessageWrapper : EmailMessageBase, IServiceObjectWrapper
    {
        /// <summary>
        /// The message every member forwards to; it is assigned once and, after the constructor's
        /// check, is never null.
        /// </summary>
        private readonly EmailMessage _message;

        /// <summary>
        /// Needed for Service and for wrapping Copy and Move results; no other member of this class
        /// reads it.
        /// </summary>
        private readonly AbstractExchangeServiceWrapper _service;

        /// <summary>
        /// A null message or a null service throws ArgumentNullException before any field is set.
        /// </summary>
        public EmailMessageWrapper(EmailMessage message, AbstractExchangeServiceWrapper service)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _message = message;
            _service = service;
        }

        /// <summary>
        /// AbstractExchangeServiceWrapper converts implicitly to ExchangeBaseService here, so
        /// callers get the abstraction, not the message's own native service.
        /// </summary>
        public override ExchangeBaseService Service => _service;

        /// <summary>
        /// The explicit implementation keeps the native EmailMessage off the public surface; only
        /// code that casts to IServiceObjectWrapper gets it.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _message;

        public override void Load() { _message.Load(); }

        public override void Load(PropertySet propertySet) { _message.Load(propertySet); }

        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            return _message.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            return _message.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions()
        {
            // Returns a fresh copy of the loaded definitions, so editing the returned collection
            // has no effect on the message.
            return new Collection<PropertyDefinitionBase>(_message.GetLoadedPropertyDefinitions().ToList());
        }

        public override ItemId Id => _message.Id;

        public override FolderId ParentFolderId => _message.ParentFolderId;

        public override string ItemClass => _message.ItemClass;

        public override string Subject
        {
            get => _message.Subject;
            set => _message.Subject = value;
        }

        public override Sensitivity Sensitivity
        {
            get => _message.Sensitivity;
            set => _message.Sensitivity = value;
        }

        public override DateTime DateTimeCreated => _message.DateTimeCreated;

        public override DateTime LastModifiedTime => _message.LastModifiedTime;

        public override void Save() { _message.Save(); }

        public override void Save(FolderId parentFolderId) { _message.Save(parentFolderId); }

        public override void Save(WellKnownFolderName parentFolderName) { _message.Save(parentFolderName); }

        /// <summary>
        /// Writes back changes made through the setters above, such as Subject and Sensitivity,
        /// using the message's own Update.
        /// </summary>
        public override void Update(ConflictResolutionMode conflictResolutionMode) { _message.Update(conflictResolutionMode); }

        public override void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) { _message.Update(conflictResolutionMode, suppressReadReceipts); }

        public override void Delete(DeleteMode deleteMode) { _message.Delete(deleteMode); }

        public override void Delete(DeleteMode deleteMode, bool suppressReadReceipts) { _message.Delete(deleteMode, suppressReadReceipts); }

        /// <summary>
        /// The copy arrives as a native item and leaves as whatever wrapper CreateWrapperFor
        /// builds; this wrapper still refers to the source message.
        /// </summary>
        public override ItemBase Copy(FolderId destinationFolderId) => _service.CreateWrapperFor(_message.Copy(destinationFolderId));

        public override ItemBase Copy(WellKnownFolderName destinationFolderName) => _service.CreateWrapperFor(_message.Copy(destinationFolderName));

        /// <summary>
        /// After Move, use the returned ItemBase for the moved item; this wrapper keeps forwarding
        /// to its original EmailMessage object.
        /// </summary>
        public override ItemBase Move(FolderId destinationFolderId) => _service.CreateWrapperFor(_message.Move(destinationFolderId));

        public override ItemBase Move(WellKnownFolderName destinationFolderName) => _service.CreateWrapperFor(_message.Move(destinationFolderName));

        public override void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            _message.SetExtendedProperty(extendedPropertyDefinition, value);
        }

        public override bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition)
        {
            return _message.RemoveExtendedProperty(extendedPropertyDefinition);
        }
    }
}
