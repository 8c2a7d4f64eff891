/*
 * Installs a process-wide TLS server certificate callback in the static constructor. Calling the
 * empty ApplyCertificateValidationPolicies is enough to make that constructor run once.
 */
using Tallerel.Configuration;
using System.Net;
using System.Net.Security;

namespace CalteRo.Internal
{
	internal static class ServicePointManagerHelper
	{
		static ServicePointManagerHelper()
		{
			var certificatePolicyErrorsLogged = false;
			var suppressServerCertificateValidationErrors = AppConfiguration.GetSetting("SuppressServerCertificateValidationErrors", false);
			var locker = new object();
			
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
			{
				// The first certificate problem is logged only once; the flag is checked again
				// inside the lock so that concurrent handshakes do not log it twice.
				if (errors != SslPolicyErrors.None && certificatePolicyErrorsLogged == false)
				{
					lock (locker)
					{
						if (certificatePolicyErrorsLogged == false)
						{
							var message = errors.ToString();
							if (certificate != null)
							{
								message += ": " + certificate.ToString(true);
							}
							Tallerel.Log.Info(Tallerel.UncategorizedLogEvents.Uncategorized_872, "There appears to be a problem with the server's certificate: " + message);
							certificatePolicyErrorsLogged = true;
						}
					}
				}

				// When the suppression setting is on, certificates with errors are still accepted
				// after being logged.
				return suppressServerCertificateValidationErrors || errors == SslPolicyErrors.None;
			};
		}

		public static void ApplyCertificateValidationPolicies() 
		{
		}
	}
}
