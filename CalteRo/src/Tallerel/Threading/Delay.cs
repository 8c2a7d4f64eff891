using System;
using System.Threading;

namespace Tallerel.Threading
{
    /// <summary>
    /// Blocks the calling thread; a zero or negative delay returns at once.
    /// </summary>
    public static class Delay
    {
        public static void Wait(int milliseconds)
        {
            if (milliseconds > 0)
            {
                Thread.Sleep(milliseconds);
            }
        }

        public static void Wait(TimeSpan delay)
        {
            if (delay > TimeSpan.Zero)
            {
                Thread.Sleep(delay);
            }
        }
    }
}
