using CalteRo;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Free/busy of one mailbox over a period: one <see cref="FreeBusyType"/> digit per block of
    /// MinutesBlock minutes.
    /// </summary>
    public class FreeBusyDescriptor
    {
        public DateTimeRangeWithZone FreeBusyRange { get; set; }
        public string FreeBusyString { get; set; }
        public bool FreeBusyWasLoaded { get; set; }
        public int MinutesBlock { get; set; }
    }
}
