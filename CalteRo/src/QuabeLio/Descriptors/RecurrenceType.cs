namespace QuabeLio.Descriptors
{
    public enum RecurrenceType
    {
        Daily,
        Weekly,
        Monthly,
        /// <summary>
        /// The Nth given day of the month, e.g. the second Tuesday.
        /// </summary>
        RelativeMonthly,
        Yearly,
        /// <summary>
        /// The Nth given day of a month of the year, e.g. the last Friday in March.
        /// </summary>
        RelativeYearly
    }
}
