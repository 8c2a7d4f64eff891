using System;

namespace CalteRo
{
    /// <summary>
    /// Recognises the Exchange Online EWS endpoint, whose autodiscover service sits at a fixed
    /// address rather than beside EWS.
    /// </summary>
    public static class EwsUrlHelper
    {
        public static readonly Uri ExchangeOnlineAutodiscoverServiceUrl = new Uri("https://autodiscover-s.outlook.com/autodiscover/autodiscover.svc");

        private static readonly string[] ExchangeOnlineHosts = { "outlook.office365.com", "outlook.office.com" };

        public static bool IsExchangeOnlineEwsUrl(Uri ewsUrl)
        {
            if (ewsUrl == null || !ewsUrl.IsAbsoluteUri)
            {
                return false;
            }

            foreach (var host in ExchangeOnlineHosts)
            {
                if (string.Equals(ewsUrl.Host, host, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
