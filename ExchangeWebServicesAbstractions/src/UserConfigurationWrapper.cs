using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped UserConfiguration.
    /// </summary>
    public class UserConfigurationWrapper : UserConfigurationBase
    {
        private readonly UserConfiguration _configuration;

        /// <summary>
        /// The service is not used by the configuration object itself; it is taken so that every
        /// wrapper the service creates has the same constructor shape.
        /// </summary>
        public UserConfigurationWrapper(UserConfiguration configuration, AbstractExchangeServiceWrapper service)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _configuration = configuration;
        }

        public override ItemId ItemId => _configuration.ItemId;

        public override UserConfigurationDictionary Dictionary => _configuration.Dictionary;

        public override void Save(string name, FolderId parentFolderId) { _configuration.Save(name, parentFolderId); }

        public override void Save(string name, WellKnownFolderName parentFolderName) { _configuration.Save(name, parentFolderName); }

        public override void Update() { _configuration.Update(); }

        public override void Delete() { _configuration.Delete(); }
    }
}
