/*
 * Presents an EWS Managed API Contact as a ContactBase, so code written against ItemBase can read,
 * save, update, delete and relocate a contact without holding the library type. Calls pass
 * straight through to the held Contact. The service wrapper given at construction is kept for two
 * uses: Service reports it, and the items that come back from Copy and Move reenter the
 * abstraction through CreateWrapperFor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped Contact; the items that Copy and Move return are
    /// wrapped through the service.
    /// </summary>
    public class ContactWrapper : ContactBase, IServiceObjectWrapper
    {
        /// <summary>
        /// Target of every forwarded call; the constructor rejects null, so no member needs its own
        /// check.
        /// </summary>
        private readonly Contact _contact;

        /// <summary>
        /// Stored only for the Service property and for wrapping the items that Copy and Move
        /// return.
        /// </summary>
        private readonly AbstractExchangeServiceWrapper _service;

        /// <summary>
        /// Both arguments are checked before anything is assigned, so a null service fails
        /// construction even when the contact is valid.
        /// </summary>
        public ContactWrapper(Contact contact, AbstractExchangeServiceWrapper service)
        {
            if (contact == null) throw new ArgumentNullException(nameof(contact));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _contact = contact;
            _service = service;
        }

        /// <summary>
        /// Reports the wrapper service rather than the Contact's native service, which keeps
        /// callers on the abstraction.
        /// </summary>
        public override ExchangeBaseService Service => _service;

        /// <summary>
        /// Explicit interface member: the native Contact is reachable only through an
        /// IServiceObjectWrapper reference, not as a public ContactWrapper member.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _contact;

        public override void Load() { _contact.Load(); }

        public override void Load(PropertySet propertySet) { _contact.Load(propertySet); }

        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            return _contact.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            return _contact.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions()
        {
            // ToList copies the definitions into a new Collection, so changes to the returned
            // collection do not reach the Contact's own set.
            return new Collection<PropertyDefinitionBase>(_contact.GetLoadedPropertyDefinitions().ToList());
        }

        public override ItemId Id => _contact.Id;

        public override FolderId ParentFolderId => _contact.ParentFolderId;

        public override string ItemClass => _contact.ItemClass;

        public override string Subject
        {
            get => _contact.Subject;
            set => _contact.Subject = value;
        }

        public override Sensitivity Sensitivity
        {
            get => _contact.Sensitivity;
            set => _contact.Sensitivity = value;
        }

        public override DateTime DateTimeCreated => _contact.DateTimeCreated;

        public override DateTime LastModifiedTime => _contact.LastModifiedTime;

        public override void Save() { _contact.Save(); }

        public override void Save(FolderId parentFolderId) { _contact.Save(parentFolderId); }

        public override void Save(WellKnownFolderName parentFolderName) { _contact.Save(parentFolderName); }

        public override void Update(ConflictResolutionMode conflictResolutionMode) { _contact.Update(conflictResolutionMode); }

        public override void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) { _contact.Update(conflictResolutionMode, suppressReadReceipts); }

        public override void Delete(DeleteMode deleteMode) { _contact.Delete(deleteMode); }

        public override void Delete(DeleteMode deleteMode, bool suppressReadReceipts) { _contact.Delete(deleteMode, suppressReadReceipts); }

        /// <summary>
        /// The copy is wrapped while this wrapper keeps pointing at the original contact; work on
        /// the copy goes through the returned ItemBase.
        /// </summary>
        public override ItemBase Copy(FolderId destinationFolderId) => _service.CreateWrapperFor(_contact.Copy(destinationFolderId));

        public override ItemBase Copy(WellKnownFolderName destinationFolderName) => _service.CreateWrapperFor(_contact.Copy(destinationFolderName));

        /// <summary>
        /// Only the returned ItemBase refers to the item Move gives back; this wrapper still
        /// forwards to the Contact object it was built with.
        /// </summary>
        public override ItemBase Move(FolderId destinationFolderId) => _service.CreateWrapperFor(_contact.Move(destinationFolderId));

        public override ItemBase Move(WellKnownFolderName destinationFolderName) => _service.CreateWrapperFor(_contact.Move(destinationFolderName));

        public override void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            _contact.SetExtendedProperty(extendedPropertyDefinition, value);
        }

        public override bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition)
        {
            return _contact.RemoveExtendedProperty(extendedPropertyDefinition);
        }
    }
}
