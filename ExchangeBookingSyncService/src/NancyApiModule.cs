/*
 * Exposes POST api/RefreshEwsConfiguration, which reloads the EWS configuration and answers 200
 * OK.
 */
using Nancy;

namespace ExchangeBookingSyncService
{
    public sealed class NancyApiModule : NancyModule
    {
        public NancyApiModule() : base("api")
        {
            Post("/RefreshEwsConfiguration", _ =>
            {
                Configuration.Config.RefreshEwsConfiguration();
                return HttpStatusCode.OK;
            });
        }
    }
}
