using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    /// <summary>
    /// Identity the ExchangeService to use
    /// </summary>
    /// <remarks>
    /// Implementations of this type may change the ExchangeService in use, for instance adding authentication
    /// headers or changing the url used.
    /// </remarks>
    public interface IExchangeServiceRequestExecutionContext
    {
        /// <summary>
        /// Applied to a service before requests run, so headers or the url can be changed per call.
        /// </summary>
        void UpdateExchangeService(ExchangeService service);

        /// <summary>
        /// Called once the server's Exchange version is known.
        /// </summary>
        void OnExchangeVersionDetermined(ExchangeVersion version);

        string GetContext();

        string GetLastResponse();
    }
}
