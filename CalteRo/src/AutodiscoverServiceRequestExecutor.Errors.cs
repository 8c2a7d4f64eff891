using System;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public partial class AutodiscoverServiceRequestExecutor
    {
        /// <summary>
        /// A busy or failing server, or a request that did not get through, is worth retrying;
        /// any other answer is final.
        /// </summary>
        private static bool IsTemporaryServerError(ServiceRemoteException exception)
        {
            switch (exception)
            {
                case AutodiscoverResponseException autodiscoverError:
                    return autodiscoverError.ErrorCode == AutodiscoverErrorCode.ServerBusy || autodiscoverError.ErrorCode == AutodiscoverErrorCode.InternalServerError;
                case ServiceResponseException responseError:
                    return responseError.ErrorCode == ServiceError.ErrorServerBusy || responseError.ErrorCode == ServiceError.ErrorInternalServerTransientError;
                case ServiceRequestException _:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The server's error code when it sent one, otherwise the exception's type name.
        /// </summary>
        private static string GetErrorDescription(Exception exception)
        {
            switch (exception)
            {
                case AutodiscoverResponseException autodiscoverError:
                    return autodiscoverError.ErrorCode.ToString();
                case ServiceResponseException responseError:
                    return responseError.ErrorCode.ToString();
                default:
                    return exception.GetType().Name;
            }
        }
    }
}
