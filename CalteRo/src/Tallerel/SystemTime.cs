using System;

namespace Tallerel
{
    /// <summary>
    /// The clock the code reads; tests may replace <see cref="UtcNow"/> to freeze time.
    /// </summary>
    public static class SystemTime
    {
        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;
    }
}
