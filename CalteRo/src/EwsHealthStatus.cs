namespace CalteRo
{
    /// <summary>
    /// EWS health status
    /// </summary>
    public enum EwsHealthStatus
    {
        /// <summary>
        /// State unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Not configured
        /// </summary>
        NotConfigured = 1,

        /// <summary>
        /// No connection to Exchange
        /// </summary>
        NoConnection = 2,

        /// <summary>
        /// Monitor not authenticated to Exchange
        /// </summary>
        NotAuthenticated = 3,

        /// <summary>
        /// All operational
        /// </summary>
        OK = 4,
    }
}
