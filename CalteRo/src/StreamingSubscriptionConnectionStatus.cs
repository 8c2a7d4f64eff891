namespace CalteRo
{
    /// <summary>
    /// Represents the status of the connection to the suberver
    /// </summary>
    public enum StreamingSubscriptionConnectionStatus
    {

        /// <summary>
        /// The client is connected to the subscription
        /// </summary>
        Connected,

        /// <summary>
        /// The client is connected to some but not all of the subscriptions
        /// </summary>
        PartiallyConnected,

        /// <summary>
        /// The client is not subscribed
        /// </summary>
        NotConnected,

        /// <summary>
        /// The client has no open connection to the server
        /// </summary>
        Offline
    }
}
