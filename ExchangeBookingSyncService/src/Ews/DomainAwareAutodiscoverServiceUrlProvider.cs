/*
 * Builds the domain list for the base autodiscover provider anew on each call, from the current
 * EWS configuration and the stored calendar monitor states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalteRo;
using ExchangeWebServicesAbstractions;
using Tallerel;

namespace ExchangeBookingSyncService.Ews
{
	/// <summary>
	/// Looks for the autodiscover service in the domains the service knows of: the EWS service
	/// account's domain first, then the domains of the monitored mailboxes.
	/// </summary>
	public class DomainAwareAutodiscoverServiceUrlProvider : AutodiscoverServiceUrlProvider
	{
		private readonly Func<EwsConfiguration> _ewsConfiguration;
		private readonly CalendarMonitorStateRepository _calendarMonitorStateRepository;

		public DomainAwareAutodiscoverServiceUrlProvider(Func<AutodiscoverServiceBase> autoDiscoverServiceFactory, Func<EwsConfiguration> ewsConfiguration, CalendarMonitorStateRepository calendarMonitorStateRepository)
			: base(autoDiscoverServiceFactory)
		{
			_ewsConfiguration = ewsConfiguration;
			_calendarMonitorStateRepository = calendarMonitorStateRepository;
		}

		protected override IEnumerable<string> GetDiscoveryDomains()
		{
			var ewsConfiguration = _ewsConfiguration();
			// Uses the text after the last '@' of the user name; a bare account name without '@'
			// falls back to the configured Domain.
			var serviceAccountDomain = GetDomain(ewsConfiguration.UserName) ?? ewsConfiguration.Domain;
			var mailboxDomains = _calendarMonitorStateRepository.GetAll().Select(state => GetDomain(state.SmtpAddress));

			// Blank domains are dropped, and repeats differing only in case collapse to one entry.
			return new[] { serviceAccountDomain }.Concat(mailboxDomains)
				.Where(domain => !string.IsNullOrWhiteSpace(domain))
				.Distinct(StringComparer.OrdinalIgnoreCase);
		}

		private static string GetDomain(string address)
		{
			var at = address?.LastIndexOf('@') ?? -1;
			return at >= 0 ? address.Substring(at + 1) : null;
		}
	}
}
