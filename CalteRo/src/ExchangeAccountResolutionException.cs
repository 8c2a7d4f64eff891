/*
 * Exception that carries an Exchange account whose resolution failed. The constructor rejects null
 * and any account whose status is Resolved.
 */
using System;
namespace CalteRo
{
    class ExchangeAccountResolutionException : Exception
    {
        public ExchangeAccount Account { get; private set; }

        public ExchangeAccountResolutionException(ExchangeAccount account)
        {
            if (account == null) throw new ArgumentNullException("account");

            if (account.Status == ExchangeAccountResolutionStatus.Resolved)
                throw new ArgumentOutOfRangeException("account", "Only faulty accounts can be specified");

            Account = account;
        }
    }
}
