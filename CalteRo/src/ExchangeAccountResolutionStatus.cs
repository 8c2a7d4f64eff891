namespace CalteRo
{
    /// <summary>
    /// Resolution status of an Exchange account
    /// </summary>
    public enum ExchangeAccountResolutionStatus
    {
        /// <summary>
        /// Account status is unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Indicates that account does not exist
        /// </summary>
        InvalidAccount = 1,

        /// <summary>
        /// We have a valid account but didn't get any good data
        /// </summary>
        Erroneous = 2,

        /// <summary>
        /// We got data we can use
        /// </summary>
        Resolved = 3,
    }
}
