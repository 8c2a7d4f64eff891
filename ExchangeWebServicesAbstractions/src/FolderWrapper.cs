/*
 * Adapts a native Folder to FolderBase by passing loading, property reads and the folder's own
 * properties straight through to it. Service reports the wrapping service, not the folder's own
 * service. The explicit IServiceObjectWrapper member gives the native folder back to code that
 * needs to unwrap it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped Folder.
    /// </summary>
    public class FolderWrapper : FolderBase, IServiceObjectWrapper
    {
        private readonly Folder _folder;

        private readonly AbstractExchangeServiceWrapper _service;

        public FolderWrapper(Folder folder, AbstractExchangeServiceWrapper service)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _folder = folder;
            _service = service;
        }

        public override ExchangeBaseService Service => _service;

        /// <summary>
        /// Because this is an explicit implementation, the native folder stays off the public
        /// surface. Only code that holds the object as IServiceObjectWrapper can reach it.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _folder;

        public override void Load() { _folder.Load(); }

        public override void Load(PropertySet propertySet) { _folder.Load(propertySet); }

        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            return _folder.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            return _folder.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions()
        {
            // ToList copies the loaded definitions into a new list, so adding to or removing from
            // the returned collection does not change what the folder reports on the next call.
            return new Collection<PropertyDefinitionBase>(_folder.GetLoadedPropertyDefinitions().ToList());
        }

        public override FolderId Id => _folder.Id;

        public override string DisplayName => _folder.DisplayName;

        public override FolderPermissionCollection Permissions => _folder.Permissions;
    }
}
