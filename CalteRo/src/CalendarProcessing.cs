namespace CalteRo
{
    /// <summary>
    ///     Specifies how the calendar handles meeting requests and meeting forwards. This property corresponds to the
    ///     CalendarProcessing parameter in Exchange.
    /// </summary>
    public enum CalendarProcessing
    {
        /// <summary>
        ///     Calendar processing is turned off.
        /// </summary>
        None,

        /// <summary>
        ///     Calendar processing is set to automatically update incoming meetings in the Calendar folder.
        /// </summary>
        AutoUpdate,

        /// <summary>
        ///     Calendar processing is set to automatically process incoming meetings.
        /// </summary>
        AutoAccept
    }
}
