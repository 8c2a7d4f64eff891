// Stand-in for the EWS Managed API: the Autodiscover service and its responses.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public sealed class AutodiscoverService : ExchangeServiceBase
    {
        public AutodiscoverService() : this(ExchangeVersion.Exchange2016) { }
        public AutodiscoverService(ExchangeVersion requestedServerVersion) : base(requestedServerVersion, TimeZoneInfo.Local) { }

        public Uri Url { get; set; }
        public string Domain { get; set; }
        public bool? IsExternal { get; internal set; } = true;
        public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get; set; }
        public bool EnableScpLookup { get; set; } = true;
        public Func<string, ICollection<string>> GetScpUrlsForDomainCallback { get; set; }

        /// <summary>
        /// GetDomainSettings and TryGetPartnerAccess throw the exception built by
        /// NotServedException and query no server, whereas the managed API sends an Autodiscover
        /// request for them.
        /// </summary>
        private T NotServed<T>(string operation) => throw NotServedException(operation);

        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
            => GetUsersSettings(new[] { userSmtpAddress }, userSettingNames)[0];

        public GetUserSettingsResponseCollection GetUsersSettings(IEnumerable<string> userSmtpAddresses, params UserSettingName[] userSettingNames)
            => Store.StoreTrace.Call(this, "GetUserSettings", new { Users = userSmtpAddresses, RequestedSettings = userSettingNames }, () => Store.StoreAutodiscover.GetUsersSettings(this, userSmtpAddresses, userSettingNames));

        public GetDomainSettingsResponse GetDomainSettings(string domain, ExchangeVersion? requestedVersion, params DomainSettingName[] domainSettingNames)
            => NotServed<GetDomainSettingsResponse>("GetDomainSettings");

        public GetDomainSettingsResponseCollection GetDomainSettings(IEnumerable<string> domains, ExchangeVersion? requestedVersion, params DomainSettingName[] domainSettingNames)
            => NotServed<GetDomainSettingsResponseCollection>("GetDomainSettings");

        public bool TryGetPartnerAccess(string targetTenantDomain, out ExchangeCredentials partnerAccessCredentials, out Uri targetTenantAutodiscoverUrl)
        {
            partnerAccessCredentials = null;
            targetTenantAutodiscoverUrl = null;
            return NotServed<bool>("TryGetPartnerAccess");
        }
    }

    public abstract class AutodiscoverResponse
    {
        internal AutodiscoverResponse() { }

        public AutodiscoverErrorCode ErrorCode { get; internal set; }
        public string ErrorMessage { get; internal set; }
    }

    public sealed class GetUserSettingsResponse : AutodiscoverResponse
    {
        internal GetUserSettingsResponse() { }

        public IDictionary<UserSettingName, object> Settings { get; } = new Dictionary<UserSettingName, object>();
    }

    public sealed class GetDomainSettingsResponse : AutodiscoverResponse
    {
        internal GetDomainSettingsResponse() { }

        public string Domain { get; internal set; }
        public IDictionary<DomainSettingName, object> Settings { get; } = new Dictionary<DomainSettingName, object>();
    }

    public abstract class AutodiscoverResponseCollection<TResponse> : AutodiscoverResponse, IEnumerable<TResponse> where TResponse : AutodiscoverResponse
    {
        private readonly List<TResponse> responses = new List<TResponse>();

        internal AutodiscoverResponseCollection(IEnumerable<TResponse> responses) { this.responses.AddRange(responses); }

        public int Count => responses.Count;
        public TResponse this[int index] => responses[index];

        public IEnumerator<TResponse> GetEnumerator() => responses.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class GetUserSettingsResponseCollection : AutodiscoverResponseCollection<GetUserSettingsResponse>
    {
        internal GetUserSettingsResponseCollection(IEnumerable<GetUserSettingsResponse> responses) : base(responses) { }
    }

    public sealed class GetDomainSettingsResponseCollection : AutodiscoverResponseCollection<GetDomainSettingsResponse>
    {
        internal GetDomainSettingsResponseCollection(IEnumerable<GetDomainSettingsResponse> responses) : base(responses) { }
    }
}
