using System;
using System.Threading;

namespace Tallerel.Threading
{
    /// <summary>
    /// Runs actions on the thread pool; an exception is handed to the error callback (or logged)
    /// instead of ending the process.
    /// </summary>
    public static class SafeThreadPool
    {
        public static void Execute(Action action)
        {
            Execute(action, ex => Log.Error(TallerelLogEvents.BackgroundActionFailed, "A background action failed.", ex));
        }

        public static void Execute(Action action, Action<Exception> onError)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    try
                    {
                        onError(ex);
                    }
                    catch (Exception handlerError)
                    {
                        Log.Error(TallerelLogEvents.BackgroundActionFailed, "The error handler of a background action failed.", handlerError);
                    }
                }
            });
        }
    }
}
