using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.Exchange.WebServices.Data;

namespace Tallerel
{
    /// <summary>
    /// One EWS service account of the booking system: where EWS is, which version to speak, and
    /// either Windows credentials or an Azure AD app (client id, tenant, certificate) for OAuth.
    /// </summary>
    public class EwsConfiguration
    {
        public string Url { get; set; }

        public ExchangeVersion Version { get; set; }

        public bool UseOAuth { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public string ClientId { get; set; }

        public string TenantId { get; set; }

        public byte[] Certificate { get; set; }

        public string CertificatePassword { get; set; }

        /// <summary>
        /// All service accounts in the booking database's EwsServiceAccount table, in Id order. A
        /// missing Version means the newest ExchangeVersion; a missing Certificate an empty one.
        /// </summary>
        public static IReadOnlyList<EwsConfiguration> LoadFromDatabase(IDbConnection connection)
        {
            return connection
                .Query<EwsServiceAccountRow>("SELECT Url, Version, UseOAuth, UserName, Password, Domain, ClientId, TenantId, Certificate, CertificatePassword FROM EwsServiceAccount ORDER BY Id")
                .Select(row => new EwsConfiguration
                {
                    Url = row.Url,
                    Version = ParseVersion(row.Version),
                    UseOAuth = row.UseOAuth,
                    UserName = row.UserName,
                    Password = row.Password,
                    Domain = row.Domain,
                    ClientId = row.ClientId,
                    TenantId = row.TenantId,
                    Certificate = row.Certificate ?? new byte[0],
                    CertificatePassword = row.CertificatePassword
                })
                .ToList()
                .AsReadOnly();
        }

        private static ExchangeVersion ParseVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return Enum.GetValues(typeof(ExchangeVersion)).Cast<ExchangeVersion>().Max();
            }
            if (!Enum.TryParse(version.Trim(), true, out ExchangeVersion result))
            {
                throw new FormatException($"'{version}' is not an Exchange version.");
            }
            return result;
        }

        /// <summary>The account without its secrets, for logs.</summary>
        public override string ToString()
        {
            return UseOAuth
                ? $"{Url} ({Version}, OAuth app {ClientId} in tenant {TenantId})"
                : $"{Url} ({Version}, {(string.IsNullOrEmpty(Domain) ? UserName : Domain + "\\" + UserName)})";
        }

        private class EwsServiceAccountRow
        {
            public string Url { get; set; }
            public string Version { get; set; }
            public bool UseOAuth { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string Domain { get; set; }
            public string ClientId { get; set; }
            public string TenantId { get; set; }
            public byte[] Certificate { get; set; }
            public string CertificatePassword { get; set; }
        }
    }
}
