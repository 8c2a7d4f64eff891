/*
 * Builds, once per configuration, the ADAL authentication context, the client assertion
 * certificate and the in-memory token cache for an EWS OAuth client, and keeps the configuration
 * they came from. This lets callers reuse them while the configuration stays the same.
 */
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Tallerel;
using CalteRo.Ews;

namespace CalteRo
{
    public class AuthenticationContextWrapper
    {
        public AuthenticationContext Context { get; }
        public ClientAssertionCertificate Certificate { get; }
        public EwsConfiguration Configuration { get; }

        public AuthenticationContextWrapper(EwsConfiguration configuration)
        {
            // The authority is the tenant id formatted into the Exchange Online authority
            // template, using invariant culture.
            var authority = string.Format(CultureInfo.InvariantCulture, ExchangeOnlineConstants.AdalAuthorityFormat,
                configuration.TenantId);

            // MachineKeySet keeps the private key in the machine key store rather than a user
            // profile, and Exportable allows the key to be exported.
            var storageFlags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable;
            var certificate = new X509Certificate2(configuration.Certificate, configuration.CertificatePassword,
                storageFlags);
            Certificate = new ClientAssertionCertificate(configuration.ClientId, certificate);

            // The token cache is keyed by client id, so wrappers for the same client share stored
            // tokens.
            var tokenCache = new InMemoryTokenCache(configuration.ClientId);
            Context = new AuthenticationContext(authority, tokenCache);
            Configuration = configuration;
        }

        /// <summary>
        /// Compares only UseOAuth, ClientId, TenantId and CertificatePassword. The certificate
        /// bytes are not compared, so a new certificate with the same password counts as the same
        /// configuration.
        /// </summary>
        public bool IsSameConfiguration(EwsConfiguration newConfig)
        {
            if (Configuration == null || Certificate == null)
            {
                return false;
            }

            if (Configuration.UseOAuth != newConfig.UseOAuth ||
                Configuration.ClientId != newConfig.ClientId ||
                Configuration.TenantId != newConfig.TenantId ||
                Configuration.CertificatePassword != newConfig.CertificatePassword)
            {
                return false;
            }

            return true;
        }
    }
}
