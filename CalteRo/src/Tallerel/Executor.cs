using System;

namespace Tallerel
{
    public static class Executor<T>
    {
        /// <summary>
        /// Runs <paramref name="action"/> up to <paramref name="attempts"/> times until it succeeds;
        /// when every attempt fails, the last failure is rethrown.
        /// </summary>
        public static T Retry(int attempts, Func<T> action)
        {
            if (attempts < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(attempts));
            }

            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return action();
                }
                catch when (attempt < attempts)
                {
                }
            }
        }
    }
}
