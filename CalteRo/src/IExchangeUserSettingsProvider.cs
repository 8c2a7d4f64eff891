/*
 * Declares how to refresh, check and read autodiscover user settings, keyed by SMTP address or
 * ExchangeAccount; each read returns a bool for success and gives the value through an out
 * parameter.
 */
using Microsoft.Exchange.WebServices.Autodiscover;
using System;
using System.Collections.Generic;

namespace CalteRo
{
    public interface IExchangeUserSettingsProvider
    {
        Uri AutodiscoverUri { get; }
        void RefreshSettings(IEnumerable<string> smtpAddresses);
        bool HasSettings(string smtpAddress);
        bool TryGetSetting<T>(string smtpAddress, UserSettingName name, out T value);
        bool TryGetSetting<T>(ExchangeAccount account, UserSettingName name, out T value);
        /// <summary>
        /// These overloads add a refresh flag to the two reads above; what the flag does is up to
        /// each implementation.
        /// </summary>
        bool TryGetSetting<T>(string smtpAddress, UserSettingName name, bool refresh, out T value);
        bool TryGetSetting<T>(ExchangeAccount account, UserSettingName name, bool refresh, out T value);
        bool TryGetGroupingInformation(string smtpAddress, out string groupingInformation);
        bool Resolve(ExchangeAccount account);
    }
}
