using Exchange = ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel.Threading;

namespace CalteRo {
    public abstract partial class ExchangeServiceRequestExecutor {
        /// <summary>
        /// Server errors that reject the requested protocol version. They are matched by name, as
        /// not every EWS API version defines all of them.
        /// </summary>
        private static readonly HashSet<string> VersionErrorCodes = new HashSet<string> {
            "ErrorInvalidServerVersion", "ErrorIncorrectSchemaVersion", "ErrorInvalidSchemaVersionForMailboxVersion"
        };

        private const string UnsupportedTimeZoneErrorCode = "ErrorTimeZone";

        /// <summary>
        /// Runs the throttled call. Temporary server and network errors are retried up to
        /// InitialNumberOfRetries times with back-off; a call the server rejects for its protocol
        /// version is repeated at the server's own version, or else at the next untried version,
        /// without using up a retry. Any other error is logged and rethrown.
        /// </summary>
        private T ExecuteInternal<T>(Func<T> action, string calledMethodName) {
            var requestId = Guid.NewGuid();
            var retryNumber = 0;
            var timeZoneRetried = false;
            var versionChanged = false;

            // A version already learned for this endpoint is used from the first attempt.
            if (_throttler.ExchangeVersion.HasValue && _throttler.ExchangeVersion.Value != _service.RequestedServerVersion) {
                ChangeExchangeVersion(requestId, calledMethodName, _throttler.ExchangeVersion.Value);
            }

            while (true) {
                try {
                    if (LogServiceCalls) {
                        LogDebug(requestId, calledMethodName, "Executing request (attempt " + (retryNumber + 1) + ")");
                    }
                    var result = action();
                    // A version that replaced a rejected one is kept for the endpoint as well.
                    if (versionChanged) {
                        _throttler.ExchangeVersion = _service.RequestedServerVersion;
                    }
                    OnRequestSucceeded(requestId, calledMethodName);
                    return result;
                } catch (Exception e) when (IsVersionError(e)) {
                    var nextVersion = GetNextExchangeVersion(e is ServiceVersionException);
                    if (nextVersion == null) {
                        LogError(requestId, calledMethodName, "No other Exchange version left to try", e);
                        throw;
                    }
                    LogDebug(requestId, calledMethodName, "Request rejected at version " + _service.RequestedServerVersion + " (" + e.Message + "). Retrying with version " + nextVersion.Value + "...");
                    ChangeExchangeVersion(requestId, calledMethodName, nextVersion.Value);
                    versionChanged = true;
                } catch (ServiceResponseException e) when (e.ErrorCode.ToString() == UnsupportedTimeZoneErrorCode && !timeZoneRetried) {
                    timeZoneRetried = true;
                    OnUnsupportedTimeZone(out var shouldRetry);
                    if (!shouldRetry) {
                        LogError(requestId, calledMethodName, "The time zone is not supported by the server", e);
                        throw;
                    }
                    LogDebug(requestId, calledMethodName, "The time zone is not supported by the server. Retrying...");
                } catch (Exception e) when (IsTemporaryError(e) && retryNumber < InitialNumberOfRetries) {
                    retryNumber++;
                    var backoffDuration = GetRetryBackoffDuration(retryNumber);
                    LogDebug(requestId, calledMethodName, string.Format("Encountered a temporary error condition: {0} ({1}). Performing retry {2} of {3} in {4} milliseconds...",
                        GetErrorDescription(e), e.Message, retryNumber, InitialNumberOfRetries, backoffDuration.TotalMilliseconds));
                    Delay.Wait(backoffDuration);
                } catch (Exception e) {
                    LogError(requestId, calledMethodName, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// The server's version is read from the first successful response on each endpoint and
        /// kept on the shared throttler, so later executors start with it.
        /// </summary>
        private void OnRequestSucceeded(Guid requestId, string calledMethodName) {
            if (_determinedServerVersion != null) {
                return;
            }
            _determinedServerVersion = ObtainExchangeVersionFromServerResponse();
            if (_determinedServerVersion == null) {
                return;
            }
            _throttler.ExchangeVersion = _determinedServerVersion.ApiVersion;
            var endpoint = _service.Url.AbsoluteUri.ToLower();
            if (!ServerEndpoints.Contains(endpoint)) {
                ServerEndpoints.Add(endpoint);
                LogDebug(requestId, calledMethodName, "Determined Exchange version " + _determinedServerVersion.ApiVersion + " for " + endpoint);
                OnExchangeVersionDetermined(_determinedServerVersion.ApiVersion);
            }
        }

        private void ChangeExchangeVersion(Guid requestId, string calledMethodName, ExchangeVersion exchangeVersion) {
            _exchangeVersionsToRetry.Remove(exchangeVersion);
            _exchangeServiceRequestExecutionContext.UpdateExchangeService(GetVersionedExchangeService(exchangeVersion));
            if (LogServiceCalls) {
                LogDebug(requestId, calledMethodName, "Requested Exchange version changed to " + exchangeVersion);
            }
        }

        /// <summary>
        /// The version the server reported comes first; otherwise the newest version not yet tried.
        /// A request that needs a newer version than the requested one never goes lower.
        /// </summary>
        private ExchangeVersion? GetNextExchangeVersion(bool requiresNewerVersion) {
            _exchangeVersionsToRetry.Remove(_service.RequestedServerVersion);
            var serverVersion = _determinedServerVersion ?? ObtainExchangeVersionFromServerResponse();
            if (serverVersion != null && _exchangeVersionsToRetry.Contains(serverVersion.ApiVersion)) {
                return serverVersion.ApiVersion;
            }
            var candidates = _exchangeVersionsToRetry
                .Where(v => !requiresNewerVersion || !IsLowerThanRequestedVersion<ExchangeVersion>(v))
                .OrderByDescending(v => (int)v)
                .ToList();
            return candidates.Count == 0 ? (ExchangeVersion?)null : candidates[0];
        }

        private static bool IsVersionError(Exception e) {
            if (e is ServiceVersionException) {
                return true;
            }
            return e is ServiceResponseException responseException && VersionErrorCodes.Contains(responseException.ErrorCode.ToString());
        }

        private static bool IsTemporaryError(Exception e) {
            switch (e) {
                case ServiceResponseException responseException:
                    return responseException.ErrorCode == ServiceError.ErrorServerBusy
                        || responseException.ErrorCode == ServiceError.ErrorInternalServerTransientError
                        || responseException.ErrorCode == ServiceError.ErrorTimeoutExpired
                        || responseException.ErrorCode == ServiceError.ErrorConnectionFailed
                        || responseException.ErrorCode == ServiceError.ErrorMailboxStoreUnavailable;
                case ServiceRequestException _:
                    return true;
                default:
                    return false;
            }
        }

        private static string GetErrorDescription(Exception e) {
            return e is ServiceResponseException responseException ? responseException.ErrorCode.ToString() : e.GetType().Name;
        }
    }
}
