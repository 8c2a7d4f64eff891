/*
 * Lets code work against ItemBase while a native EWS Item does the work. Reads, writes, saves,
 * updates and deletes go straight to the held item and take effect on it at once. The service
 * given to the constructor serves two roles: it is the value of Service, and it wraps the items
 * that Copy and Move yield, so this wrapper and the objects it hands out share one service. The
 * native item is reachable only through the explicit IServiceObjectWrapper member.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped Item; the items that Copy and Move return are
    /// wrapped through the service, like every other item it hands out.
    /// </summary>
    public class ItemWrapper : ItemBase, IServiceObjectWrapper
    {
        private readonly Item _item;

        private readonly AbstractExchangeServiceWrapper _service;

        public ItemWrapper(Item item, AbstractExchangeServiceWrapper service)
        {
            // Both arguments are checked here, and the readonly fields are set nowhere else, so a
            // wrapper never holds a null item or service and no member needs its own null check.
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _item = item;
            _service = service;
        }

        /// <summary>
        /// Reports the wrapping service rather than the service the native item was bound through,
        /// so a caller that follows Service stays inside the abstraction.
        /// </summary>
        public override ExchangeBaseService Service => _service;

        /// <summary>
        /// This member is implemented explicitly, so the native item is hidden on ItemBase and
        /// reachable only by casting to IServiceObjectWrapper.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _item;

        public override void Load() { _item.Load(); }

        public override void Load(PropertySet propertySet) { _item.Load(propertySet); }

        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            return _item.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            return _item.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions()
        {
            // ToList copies the loaded definitions into a new list on every call, so adding to or
            // removing from the returned collection leaves the item untouched.
            return new Collection<PropertyDefinitionBase>(_item.GetLoadedPropertyDefinitions().ToList());
        }

        public override ItemId Id => _item.Id;

        public override FolderId ParentFolderId => _item.ParentFolderId;

        public override string ItemClass => _item.ItemClass;

        public override string Subject
        {
            get => _item.Subject;
            set => _item.Subject = value;
        }

        public override Sensitivity Sensitivity
        {
            get => _item.Sensitivity;
            set => _item.Sensitivity = value;
        }

        public override DateTime DateTimeCreated => _item.DateTimeCreated;

        public override DateTime LastModifiedTime => _item.LastModifiedTime;

        public override void Save() { _item.Save(); }

        public override void Save(FolderId parentFolderId) { _item.Save(parentFolderId); }

        public override void Save(WellKnownFolderName parentFolderName) { _item.Save(parentFolderName); }

        public override void Update(ConflictResolutionMode conflictResolutionMode) { _item.Update(conflictResolutionMode); }

        public override void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) { _item.Update(conflictResolutionMode, suppressReadReceipts); }

        public override void Delete(DeleteMode deleteMode) { _item.Delete(deleteMode); }

        public override void Delete(DeleteMode deleteMode, bool suppressReadReceipts) { _item.Delete(deleteMode, suppressReadReceipts); }

        /// <summary>
        /// Copy yields a new native item in the destination folder, which is wrapped through the
        /// same service before it is returned. This wrapper keeps pointing at the source item.
        /// </summary>
        public override ItemBase Copy(FolderId destinationFolderId) => _service.CreateWrapperFor(_item.Copy(destinationFolderId));

        public override ItemBase Copy(WellKnownFolderName destinationFolderName) => _service.CreateWrapperFor(_item.Copy(destinationFolderName));

        /// <summary>
        /// As with Copy, the moved item comes back wrapped, while _item still holds the object the
        /// call was made on.
        /// </summary>
        public override ItemBase Move(FolderId destinationFolderId) => _service.CreateWrapperFor(_item.Move(destinationFolderId));

        public override ItemBase Move(WellKnownFolderName destinationFolderName) => _service.CreateWrapperFor(_item.Move(destinationFolderName));

        public override void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            _item.SetExtendedProperty(extendedPropertyDefinition, value);
        }

        public override bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition)
        {
            return _item.RemoveExtendedProperty(extendedPropertyDefinition);
        }
    }
}
