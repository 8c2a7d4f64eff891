/*
 * Passes a failed account subscription to event handlers, holding the account and the exception.
 * When the exception is a ServiceResponseException, its EWS service error code is also copied out;
 * otherwise ErrorCode keeps its default value.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public class AccountSubscriptionFailedEventArgs : EventArgs
    {
        public ServiceError ErrorCode { get; private set; }

        public Exception Error { get; private set; }

        public ExchangeAccount Account { get; private set; }

        public AccountSubscriptionFailedEventArgs(ExchangeAccount account, Exception error)
        {
            if (account == null) throw new ArgumentNullException(nameof(account));
            if (error == null) throw new ArgumentNullException(nameof(error));

            Account = account;
            Error = error;

            if (error is ServiceResponseException eex)
                ErrorCode = eex.ErrorCode;
        }
    }
}
