/*
 * Carries the item whose processing failed, together with the exception that ended it, as event
 * data for failure handlers.
 */
using System;

namespace Tallerel.Processing
{
    public class ProcessingFailedEventArgs<T> : EventArgs
    {
        public ProcessingFailedEventArgs(T task, Exception exception)
        {
            Task = task;
            Exception = exception;
        }

        /// <summary>The item whose processing failed.</summary>
        public T Task { get; }

        public Exception Exception { get; }
    }
}
