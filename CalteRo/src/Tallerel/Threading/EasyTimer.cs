using System;
using System.Threading;

namespace Tallerel.Threading
{
    public static class EasyTimer
    {
        /// <summary>
        /// Runs <paramref name="action"/> every <paramref name="interval"/>, first after one interval,
        /// never twice at the same time; a failure is logged. Disposing the result stops it.
        /// </summary>
        public static IDisposable SetInterval(Action action, TimeSpan interval)
        {
            int running = 0;
            return new Timer(_ =>
            {
                if (Interlocked.Exchange(ref running, 1) == 1)
                {
                    return;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error(TallerelLogEvents.IntervalActionFailed, "An interval action failed.", ex);
                }
                finally
                {
                    Volatile.Write(ref running, 0);
                }
            }, null, interval, interval);
        }
    }
}
