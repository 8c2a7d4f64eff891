// Stand-in Exchange store: Autodiscover user settings, answered from the mailbox folders and
// their optional Mailbox.json (display name, aliases, grouping information, version).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Store
{
    /// <summary>
    /// Answers Autodiscover from the mailbox folders on disk rather than from a server: each
    /// address is looked up with ExchangeStore.FindMailbox, and only display name, SMTP address,
    /// EWS and OAB URLs, the version settings and grouping information get values, so any other
    /// requested setting name is left out of the response.
    /// </summary>
    internal static class StoreAutodiscover
    {
        /// <summary>
        /// One response per address, in order; an address without a mailbox answers InvalidUser.
        /// Without a Url the service settles on https://autodiscover.&lt;domain&gt;/autodiscover/autodiscover.svc;
        /// the EWS URL answered sits on the Url's scheme, host and port.
        /// </summary>
        public static GetUserSettingsResponseCollection GetUsersSettings(AutodiscoverService service, IEnumerable<string> userSmtpAddresses, UserSettingName[] userSettingNames)
        {
            var addresses = userSmtpAddresses.ToList();
            if (service.Url == null)
            {
                var at = addresses.FirstOrDefault()?.LastIndexOf('@') ?? -1;
                if (at < 0) throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
                service.Url = new Uri("https://autodiscover." + addresses[0].Substring(at + 1) + "/autodiscover/autodiscover.svc");
            }
            ExchangeStore.Served(service);
            var ewsUrl = new UriBuilder(service.Url.Scheme, service.Url.Host, service.Url.Port, "EWS/Exchange.asmx").Uri.ToString();
            return new GetUserSettingsResponseCollection(addresses.Select(address => GetUserSettings(ExchangeStore.FindMailbox(address), address, ewsUrl, userSettingNames)).ToList());
        }

        static GetUserSettingsResponse GetUserSettings(StoreMailbox mailbox, string address, string ewsUrl, UserSettingName[] userSettingNames)
        {
            var response = new GetUserSettingsResponse();
            if (mailbox == null)
            {
                response.ErrorCode = AutodiscoverErrorCode.InvalidUser;
                response.ErrorMessage = "Invalid user: '" + address + "'";
                return response;
            }
            var version = mailbox.Settings.Version ?? ExchangeStore.ServerVersion;
            foreach (var name in userSettingNames)
            {
                switch (name)
                {
                    case UserSettingName.UserDisplayName: response.Settings[name] = mailbox.DisplayName; break;
                    case UserSettingName.AutoDiscoverSMTPAddress: response.Settings[name] = mailbox.Address; break;
                    case UserSettingName.InternalEwsUrl: response.Settings[name] = ewsUrl; break;
                    case UserSettingName.ExternalOABUrl: response.Settings[name] = new Uri(new Uri(ewsUrl), "/OAB/").ToString(); break;
                    case UserSettingName.CasVersion:
                    case UserSettingName.ExternalEwsVersion:
                    case UserSettingName.MailboxVersion: response.Settings[name] = version; break;
                    case UserSettingName.GroupingInformation:
                        if (mailbox.Settings.GroupingInformation != null) response.Settings[name] = mailbox.Settings.GroupingInformation;
                        break;
                }
            }
            return response;
        }
    }
}
