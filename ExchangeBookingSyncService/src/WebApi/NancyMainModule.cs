/*
 * Serves the "Main" view at the site root, with Nancy negotiating the response format.
 */
using Nancy;

namespace ExchangeBookingSyncService.WebApi
{
	public sealed class NancyMainModule : NancyModule
	{
		#region Constructors

		public NancyMainModule() : base("/")
		{
			Get("/", _ => Negotiate.WithView("Main"));
		}

		#endregion
	}
}
