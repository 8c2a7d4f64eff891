/*
 * Builds streaming subscription info for an account. The group name comes from the user settings
 * provider, and the subscription id comes from the monitor state returned by the injected state
 * function. Callers can ask for a settings refresh first, which re-queries grouping information
 * for that one SMTP address.
 */
using System;
using System.Linq;
using Tallerel;


namespace CalteRo
{
    public class StreamingSubscriptionInfoProvider : IStreamingSubscriptionInfoProvider
    {
        private readonly Func<ExchangeAccount, CalendarMonitorState> _stateProvider;
        private readonly IExchangeUserSettingsProvider _userSettingsProvider;

        public StreamingSubscriptionInfoProvider(IExchangeUserSettingsProvider userSettingsProvider,
            Func<ExchangeAccount, CalendarMonitorState> stateProvider)
        {
            if (userSettingsProvider == null) throw new ArgumentNullException(nameof(userSettingsProvider));
            if (stateProvider == null) throw new ArgumentNullException(nameof(stateProvider));

            _userSettingsProvider = userSettingsProvider;
            _stateProvider = stateProvider;
        }

        public StreamingSubscriptionInfo GetSubscriptionInfo(ExchangeAccount account,
            bool refreshGroupingInformation)
        {
            if (account == null) throw new ArgumentNullException(nameof(account));

            // The refresh runs before the lookup, so the group name reflects the refreshed
            // settings.
            if (refreshGroupingInformation)
            {
                _userSettingsProvider.RefreshSettings(account.ToEnumerable()
                    .Select(x => x.SmtpAddress));
            }

            // The state function is called on every request, and its SubscriptionId is copied as
            // it is.
            var state = _stateProvider(account);

            return new StreamingSubscriptionInfo
            {
                SubscriptionGroup = LookupGroupingInformation(account),
                SubscriptionId = state.SubscriptionId
            };
        }

        private string LookupGroupingInformation(ExchangeAccount account)
        {
            var found = _userSettingsProvider.TryGetGroupingInformation(account.SmtpAddress, out string groupName);

            // An account with no grouping information falls into the catch-all group instead of
            // failing.
            return found ? groupName : StreamingSubscriptionGroup.CatchAllGroupName;
        }
    }
}
