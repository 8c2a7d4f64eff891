/*
 * Maps the exception that sent a calendar monitor to the error queue onto an ErrorInterpretation
 * category. The exception overload unwraps AggregateExceptions and matches known exception types.
 * For a ServiceResponseException it passes the server's ServiceError code to the second overload,
 * which sorts codes into mailbox, permission, configuration, throttling and transient groups.
 * Neither overload keeps state.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    partial class CalendarMonitorErrorQueue
    {
        /// <summary>
        /// Classifies the error that sent a monitor to the queue, so the wait before its retry fits
        /// the cause. Wrapping exceptions are unwrapped first; anything not recognised is General.
        /// </summary>
        static ErrorInterpretation Interpret(Exception error)
        {
            // Each pass takes InnerException, which for an AggregateException holding several
            // errors is only the first, so the others never affect the result.
            while (error is AggregateException && error.InnerException != null)
            {
                error = error.InnerException;
            }

            // Cases are tried top to bottom, and derived types fall under their base case; for
            // example, ArgumentNullException counts as an ApplicationError through
            // ArgumentException.
            switch (error)
            {
                // A null error, or an AggregateException with no inner exception, ends up as
                // General.
                case null:
                    return ErrorInterpretation.General;
                case ExchangeAccountResolutionException _:
                    return ErrorInterpretation.AccountResolutionError;
                case MailboxNotFoundException _:
                    return ErrorInterpretation.NonExistingMailbox;
                case ServiceResponseException serviceResponseException:
                    // The server's code decides here, so a ServiceError.ErrorServerBusy reply
                    // becomes Throttling rather than Transient.
                    return Interpret(serviceResponseException.ErrorCode);
                case ExchangeCommunicationException _:
                case ServiceRequestException _:
                case WebException _:
                case IOException _:
                case TimeoutException _:
                    return ErrorInterpretation.Transient;
                case ServiceLocalException _:
                case NullReferenceException _:
                case InvalidCastException _:
                case ArgumentException _:
                case InvalidOperationException _:
                case NotSupportedException _:
                    return ErrorInterpretation.ApplicationError;
                default:
                    return ErrorInterpretation.General;
            }
        }

        static ErrorInterpretation Interpret(ServiceError errorCode)
        {
            switch (errorCode)
            {
                case ServiceError.ErrorNonExistentMailbox:
                case ServiceError.ErrorInvalidMailbox:
                    return ErrorInterpretation.NonExistingMailbox;
                case ServiceError.ErrorImpersonateUserDenied:
                case ServiceError.ErrorImpersonationFailed:
                case ServiceError.ErrorAccessDenied:
                    return ErrorInterpretation.InsufficientPermissions;
                case ServiceError.ErrorMailReceiveQuotaExceeded:
                case ServiceError.ErrorFolderNotFound:
                    return ErrorInterpretation.MailboxConfiguration;
                case ServiceError.ErrorServerBusy:
                case ServiceError.ErrorExceededConnectionCount:
                    return ErrorInterpretation.Throttling;
                case ServiceError.ErrorInternalServerTransientError:
                case ServiceError.ErrorTimeoutExpired:
                case ServiceError.ErrorConnectionFailed:
                case ServiceError.ErrorMailboxStoreUnavailable:
                case ServiceError.ErrorMailboxMoveInProgress:
                    return ErrorInterpretation.Transient;
                // Codes not listed here give General, the same as an unrecognised exception type.
                default:
                    return ErrorInterpretation.General;
            }
        }
    }
}
