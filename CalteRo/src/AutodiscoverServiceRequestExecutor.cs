/*
 * Runs an autodiscover call under a Polly retry policy that retries server errors the filter
 * classes as temporary, with exponential back-off and a debug line per retry. If the call still
 * fails because the server rejected the requested-version header, and the wrapper's server info
 * reports a different API version, the wrapper switches to that version and the whole retried call
 * runs again. Any other failure is rethrown. The void overload wraps its action so that it returns
 * null and goes through the generic path.
 */
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Polly;
using System;

namespace CalteRo
{
    public partial class AutodiscoverServiceRequestExecutor
    {
        private readonly EnhancedAutodiscoverServiceWrapper _service;
        private readonly ILogger _logger;

        public int InitialNumberOfRetries { get; set; }


        public AutodiscoverServiceRequestExecutor(EnhancedAutodiscoverServiceWrapper service) : this(service, DefaultEwsLogger.Instance)
        {
        }

        public AutodiscoverServiceRequestExecutor(EnhancedAutodiscoverServiceWrapper service, ILogger logger)
        {
            _service = service;
            _logger = logger;
            // Each retry waits 2^attempt seconds, so five retries wait 2, 4, 8, 16 and 32 seconds
            // in turn.
            InitialNumberOfRetries = 5;
        }

        public void Execute(Action action)
        {
            Execute<object>(() =>
            {
                action();
                return null;
            });
        }

        public T Execute<T>(Func<T> action)
        {
            // One id per Execute call, so the debug lines from every retry and version switch of
            // that call can be grouped.
            var requestId = Guid.NewGuid();
            var calledMethodName = Utils.GetCalledMethodName(action);

            var retryPolicy = Policy
                .Handle<ServiceRemoteException>(IsTemporaryServerError)
                .WaitAndRetry(
                    InitialNumberOfRetries,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                    (exception, timeSpan, context) =>
                    {
                        LogDebug(requestId, calledMethodName,
                            string.Format("Encountered a temporary error condition on the server: {0} ({1}). Performing retry in {2} milliseconds...", GetErrorDescription(exception), exception.Message, timeSpan.TotalMilliseconds));
                    });

            // Each pass either returns, rethrows, or changes the requested version and goes round
            // again with the same retry policy.
            while (true)
            {
                try
                {
                    return retryPolicy.Execute(action);
                }
                catch (AutodiscoverResponseException e)
                {
                    // the target account server may still require a higher version (e.g. Exchange 2010), in this case we need to update our requested version
                    if (e.ErrorCode == AutodiscoverErrorCode.InvalidRequest && e.Message == "The RequestedServerVersion header is missing or invalid." && _service.ServerInfo != null)
                    {
                        var exchangeVersion = _service.ServerInfo.GetExchangeServerVersion().ApiVersion;
                        // When the version already matches, the switch is skipped and the
                        // exception is rethrown, so the same error can't loop forever.
                        if (_service.RequestedServerVersion != exchangeVersion)
                        {
                            _service.UpdateExchangeVersion(exchangeVersion);
                            continue;
                        }
                    }

                    throw;
                }
            }
        }

        private void LogDebug(Guid requestId, string calledMethodName, string message)
        {
            // Fields are pipe-separated, and the service URL is prefixed only when the logger asks
            // for it.
            var debugMessage = (_logger.LogServiceUrl ? _service.Url.AbsoluteUri + "|" : "") + requestId + "|" + calledMethodName + "|" + message;
            _logger.Debug(this, debugMessage);
        }
    }
}
