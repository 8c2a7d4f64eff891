/*
 * Represents an Exchange mailbox by the SMTP address it was created with, plus details read from
 * Autodiscover settings. Status is recomputed from Settings on every read. The primary address and
 * display name first try to resolve an unresolved account through the provider, then fall back to
 * the given address when the setting is absent. Equality and hashing use only the given address,
 * ignoring case. The log helpers tag messages with the address and its resolution state.
 */
using Microsoft.Exchange.WebServices.Autodiscover;
using System;
using System.Collections.Generic;

namespace CalteRo
{
    public class ExchangeAccount : IEwsPrincipalContext, IEquatable<ExchangeAccount>
    {

        /// <summary>
        /// Null only for accounts made through AssumeResolved; such an account cannot be resolved
        /// on demand.
        /// </summary>
        private readonly IExchangeUserSettingsProvider _settingsProvider = null;

        internal AutodiscoverUserSettings Settings;

        public string SmtpAddress { get; }
        public ExchangeAccountResolutionStatus Status => DetermineAccountStatus(Settings);

        public string PrimarySmtpAddress
        {
            get
            {
                // Throws InvalidOperationException if the account is unresolved and cannot be
                // resolved now; the fallback to SmtpAddress applies only when the setting is
                // missing.
                if (!TryObtainUserSetting(UserSettingName.AutoDiscoverSMTPAddress, out string emailAddress))
                {
                    return SmtpAddress;
                }
                return emailAddress;
            }
        }

        public string DisplayName
        {
            get
            {
                if (!TryObtainUserSetting(UserSettingName.UserDisplayName, out string displayName))
                {
                    return SmtpAddress;
                }
                return displayName;
            }
        }

        public bool IsResolved => Status == ExchangeAccountResolutionStatus.Resolved;

        private ExchangeAccount(string smtpAddress)
        {
            SmtpAddress = smtpAddress ?? throw new ArgumentNullException("smtpAddress");
        }

        public ExchangeAccount(string smtpAddress, IExchangeUserSettingsProvider settingsProvider)
            : this(smtpAddress)
        {
            if (settingsProvider == null)
            {
                throw new ArgumentNullException("settingsProvider");
            }
            _settingsProvider = settingsProvider;

            // Resolution runs at construction only if the provider already has settings for this
            // address; otherwise it waits until the first setting lookup.
            if (_settingsProvider.HasSettings(smtpAddress))
            {
                _settingsProvider.Resolve(this);
            }
        }

        public string FormatLogMessage(string message)
        {
            return FormatLogMessage(string.Empty, message);
        }

        public string FormatLogMessage(string prefix, string message)
        {
            // An address that fails the email pattern gets no tag; the prefix and message are
            // simply joined.
            if (!Utils.EmailRegex.IsMatch(SmtpAddress))
            {
                return prefix + message;
            }
            if (!string.IsNullOrEmpty(prefix) && !prefix.EndsWith("|"))
            {
                prefix += "|";
            }
            string value = SmtpAddress;
            if (!IsResolved)
            {
                value = value + " (" + Status.ToString() + ")";
            }
            else if (!SmtpAddress.Equals(PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase))
            {
                value = PrimarySmtpAddress + "(" + SmtpAddress + ")";
            }
            return prefix + value + "|" + message;
        }

        public override bool Equals(object obj)
        {
            ExchangeAccount other = obj as ExchangeAccount;
            return Equals(other);
        }

        public bool Equals(ExchangeAccount other)
        {
            if (other == null)
            {
                return false;
            }
            return SmtpAddress.Equals(other.SmtpAddress, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Lower-casing before hashing keeps the hash consistent with the case-insensitive
            // Equals.
            return SmtpAddress.ToLowerInvariant().GetHashCode();
        }

        public string ToSummary()
        {
            string autodError = string.Empty;
            if (Status == ExchangeAccountResolutionStatus.Erroneous && Settings != null)
            {
                if (!Settings.AutodiscoverRequestSucceeded)
                {
                    autodError = "Failed";
                }
                if (Settings.Error != AutodiscoverErrorCode.NoError)
                {
                    if (autodError.Length > 0)
                    {
                        autodError += "|";
                    }
                    autodError += Settings.Error;
                }
            }
            return FormatLogMessage(autodError);
        }

        private bool TryObtainUserSetting(UserSettingName userSetting, out string userSettingValue)
        {
            AutodiscoverUserSettings settings = Settings;
            if (DetermineAccountStatus(settings) != ExchangeAccountResolutionStatus.Resolved)
            {
                // An unresolved account gets one resolution attempt through the provider; if that
                // fails, or there is no provider, this throws.
                if (_settingsProvider == null || !_settingsProvider.Resolve(this))
                {
                    throw new InvalidOperationException("The " + userSetting.ToString() + " setting can only be accessed on resolved accounts. Account status is: " + Status.ToString());
                }
                settings = Settings;
            }
            settings.Settings.TryGetValue(userSetting, out var value);
            // A value that is not a string counts as missing, so callers fall back just as for an
            // absent setting.
            userSettingValue = (value as string);
            return userSettingValue != null;
        }

        public static ExchangeAccount AssumeResolved(string smtpAddress)
        {
            // Builds a resolved account without calling Autodiscover; its only setting is the
            // address, so DisplayName also returns the address.
            return new ExchangeAccount(smtpAddress)
            {
                Settings = new AutodiscoverUserSettings
                {
                    AutodiscoverRequestSucceeded = true,
                    Error = AutodiscoverErrorCode.NoError,
                    RetrievedAt = DateTime.Now,
                    Settings = new Dictionary<UserSettingName, object>
                    {
                        { UserSettingName.AutoDiscoverSMTPAddress, smtpAddress }
                    }
                }
            };
        }

        /// <summary>
        /// InvalidUser is checked before the general error test, so it maps to InvalidAccount
        /// rather than Erroneous.
        /// </summary>
        private static ExchangeAccountResolutionStatus DetermineAccountStatus(AutodiscoverUserSettings settings)
        {
            if (settings == null)
            {
                return ExchangeAccountResolutionStatus.Unknown;
            }
            if (settings.Error == AutodiscoverErrorCode.InvalidUser)
            {
                return ExchangeAccountResolutionStatus.InvalidAccount;
            }
            if (!settings.AutodiscoverRequestSucceeded || settings.Error != AutodiscoverErrorCode.NoError)
            {
                return ExchangeAccountResolutionStatus.Erroneous;
            }
            return ExchangeAccountResolutionStatus.Resolved;
        }
    }
}
