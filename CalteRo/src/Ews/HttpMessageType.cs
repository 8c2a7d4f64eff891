namespace CalteRo.Ews
{
    /// <summary>
    /// Used by raw exchange request loggers to flag whether the message is one being sent to Exchange or a response
    /// received from Exchange.
    /// </summary>
    public enum HttpMessageType
    {
        /// <summary>
        /// The message is a request being sent to Exchange.
        /// </summary>
        Request,

        /// <summary>
        /// The message is a response sent from Exchange.
        /// </summary>
        Response
    }
}
