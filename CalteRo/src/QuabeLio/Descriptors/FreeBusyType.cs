namespace QuabeLio.Descriptors
{
    /// <summary>
    /// One digit per block of a free/busy string.
    /// </summary>
    public enum FreeBusyType
    {
        Free = 0,
        Tentative = 1,
        Busy = 2,
        OutOfOffice = 3,
        NoData = 4
    }
}
