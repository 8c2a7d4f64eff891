/*
 * Extracts an SMTP address from an EWS EmailAddress. An optional "smtp:" prefix is removed,
 * ignoring case, and the rest is accepted only if the email validator passes it. A null address is
 * treated as empty and fails.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Utils;

// ReSharper disable once CheckNamespace
namespace CalteRo
{
    public static class EmailAddressExtensions
    {
        public static bool TryGetSmtpAddress(this EmailAddress emailAddress, out string smtpAddress)
        {
            var emailAddressRaw = emailAddress.Address ?? String.Empty;

            if (emailAddressRaw.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
            {
                emailAddressRaw = emailAddressRaw.Substring(5);
            }

            if (EmailValidator.Default.IsValidEmail(emailAddressRaw))
            {
                smtpAddress = emailAddressRaw;
                return true;
            }

            smtpAddress = null;

            return false;
        }
    }
}
