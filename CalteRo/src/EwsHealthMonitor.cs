/*
 * Tracks whether an Exchange service can be reached and authenticated, and exposes the result as
 * Status. Start runs one check on the thread pool and then one every five minutes, while Recheck
 * runs a single check on the caller's thread. All checks go through PerformHealthCheck, which maps
 * failures to statuses.
 */
namespace CalteRo
{
	using System;
	using System.Net;
	using Microsoft.Exchange.WebServices.Data;
	using ExchangeWebServicesAbstractions;
	using Tallerel.Threading;

	public class EwsHealthMonitor : IDisposable
	{
		readonly Func<ExchangeBaseService> _serviceFactory;
		IDisposable _heartBeatTimer;

		public EwsHealthStatus Status { get; set; }

		public EwsHealthMonitor(Func<ExchangeBaseService> serviceFactory)
		{
			if (serviceFactory == null) throw new ArgumentNullException("serviceFactory");
			_serviceFactory = serviceFactory;

			// The constructor only sets NotConfigured or Unknown; a working service leaves Status
			// at its default until a heartbeat runs.
			try
			{
				var service = _serviceFactory.Invoke();
				if (service == null) Status = EwsHealthStatus.NotConfigured;
			}
			catch (Exception) { Status = EwsHealthStatus.Unknown; }
		}

		public void Start()
		{
			// Start may be called only once; a second call throws.
			if (_heartBeatTimer != null) throw new InvalidOperationException("The health monitor is already initialized.");

			// We want to do an "initial" check as fast as possible
			SafeThreadPool.Execute(() => Heartbeat());

			// Check every 5 minutes
			_heartBeatTimer = EasyTimer.SetInterval(Heartbeat, TimeSpan.FromMinutes(5));
		}

		public void Recheck()
		{
			Heartbeat();
		}

		void Heartbeat()
		{
			try
			{
				Status = PerformHealthCheck(_serviceFactory());
			}
			catch (Exception) { Status = EwsHealthStatus.Unknown; }
		}

		public static EwsHealthStatus PerformHealthCheck(ExchangeBaseService service)
		{
			if (service == null) return EwsHealthStatus.NotConfigured;
			try
			{
				service.TestConnectivity();
				return EwsHealthStatus.OK;
			}
			catch (ServiceRemoteException e)
			{
				// Connection and DNS failures mean NoConnection, HTTP 401 or 403 means
				// NotAuthenticated, and any other failure means Unknown.
				var wex = e.FindInnerException<WebException>();
				if (wex != null)
				{
					if (wex.Status == WebExceptionStatus.ConnectFailure ||
						wex.Status == WebExceptionStatus.NameResolutionFailure)
						return EwsHealthStatus.NoConnection;

					if (wex.Response != null)
					{
						var hwr = wex.Response as HttpWebResponse;
						if (hwr != null)
						{
							if (hwr.StatusCode == HttpStatusCode.Unauthorized ||
								hwr.StatusCode == HttpStatusCode.Forbidden)
								return EwsHealthStatus.NotAuthenticated;
						}
					}
				}
				return EwsHealthStatus.Unknown;
			}
			catch (Exception)
			{
				return EwsHealthStatus.Unknown;
			}
		}
		public void Dispose()
		{
			// Does nothing if Start was never called.
			_heartBeatTimer?.Dispose();
		}
	}
}
