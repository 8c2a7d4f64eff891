/*
 * Sets up the EWS request executor with ten retries and a throttler per service id. The
 * throttler's concurrency limits come from app settings, with the default policy as fallback, and
 * are logged when fetched. The throttler's back-off grows by one second per retry, up to a
 * one-minute cap.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Configuration;

namespace CalteRo
{
    public class EnhancedExchangeServiceRequestExecutor : ExchangeServiceRequestExecutor
    {
        public EnhancedExchangeServiceRequestExecutor(EnhancedExchangeServiceWrapper service, IExchangeServiceRequestExecutionContext exchangeServiceRequestExecutionContext)
            : base(service, exchangeServiceRequestExecutionContext, DefaultEwsLogger.Instance)
        {
            // Overrides the base default retry count.
            InitialNumberOfRetries = 10;
        }

        protected override ExchangeServiceThrottler CreateServiceThrottler(string id)
        {
            return new EnhancedExchangeServiceThrottler(id, GetRateLimitingPolicy(id));
        }

        private EwsServiceAccountRateLimitingPolicy GetRateLimitingPolicy(string id)
        {
            // A setting that is absent from configuration takes the default policy's value, and
            // the policy is frozen before it is handed to the throttler.
            var rateLimitingPolicy = new EwsServiceAccountRateLimitingPolicy
            {
                MaxServiceAccountConcurrency =
                    AppConfiguration.GetSetting("EwsRateLimitingPolicy.MaxServiceAccountConcurrency",
                        EwsServiceAccountRateLimitingPolicy.Default.MaxServiceAccountConcurrency),
                MaxTargetAccountConcurrency =
                    AppConfiguration.GetSetting("EwsRateLimitingPolicy.MaxTargetAccountConcurrency",
                        EwsServiceAccountRateLimitingPolicy.Default.MaxTargetAccountConcurrency)
            }.Freeze();
            Log.Info(
                EwsLogEvents.GetRateLimitPolicy, "EWS rate limiting policy fetched.", new {
                    ServiceId = id,
                    rateLimitingPolicy.MaxServiceAccountConcurrency,
                    rateLimitingPolicy.MaxTargetAccountConcurrency
                });
            return rateLimitingPolicy;
        }

        private class EnhancedExchangeServiceThrottler : ExchangeServiceThrottler
        {
            public EnhancedExchangeServiceThrottler(string id, EwsServiceAccountRateLimitingPolicy rateLimitingPolicy) : base(id, rateLimitingPolicy)
            {
            }

            public override TimeSpan GetRetryBackOffDuration(int retryNumber)
            {
                // Example: retry 3 waits 3000 ms, while retry 90 would be 90000 ms and is capped
                // at 60000 ms.
                var milliseconds = retryNumber * 1000;
                // A zero or negative retry number waits the full minute instead of not waiting,
                // and so does a product that wraps negative for very large retry numbers.
                if (milliseconds <= 0)
                {
                    milliseconds = 60 * 1000;
                }
                milliseconds = Math.Min(milliseconds, 60 * 1000);
                return TimeSpan.FromMilliseconds(milliseconds);
            }
        }

    }
}
