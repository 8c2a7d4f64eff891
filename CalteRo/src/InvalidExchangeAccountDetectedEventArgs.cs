using System;

namespace CalteRo
{
    /// <summary>
    /// Names an account that Exchange does not know, so it can be marked as not monitorable.
    /// </summary>
    public class InvalidExchangeAccountDetectedEventArgs : EventArgs
    {
        public ExchangeAccount Account { get; private set; }

        public InvalidExchangeAccountDetectedEventArgs(ExchangeAccount account)
        {
            if (account == null) throw new ArgumentNullException(nameof(account));

            Account = account;
        }
    }
}
