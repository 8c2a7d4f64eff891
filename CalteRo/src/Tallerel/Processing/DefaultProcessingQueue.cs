using System;
using System.Collections.Generic;
using System.Threading;

namespace Tallerel.Processing
{
    /// <summary>
    /// Processes enqueued items in the background, in order, on up to a fixed number of thread-pool
    /// workers. A processor failure raises <see cref="ProcessingFailed"/> (or is logged when nobody
    /// listens) and the queue goes on with the next item.
    /// </summary>
    public class DefaultProcessingQueue<T> : IDisposable
    {
        private readonly Action<T> _processor;
        private readonly int _workerCount;
        private readonly Queue<T> _pending = new Queue<T>();
        private readonly object _syncRoot = new object();
        private int _activeWorkers;
        private bool _isDisposed;

        public DefaultProcessingQueue(Action<T> processor)
            : this(processor, Environment.ProcessorCount)
        {
        }

        protected DefaultProcessingQueue(Action<T> processor, int workerCount)
        {
            _processor = processor ?? throw new ArgumentNullException(nameof(processor));
            _workerCount = Math.Max(1, workerCount);
        }

        /// <summary>
        /// The most items that may wait (not yet started); an item enqueued while the queue is full
        /// is dropped.
        /// </summary>
        public int Capacity { get; set; } = int.MaxValue;

        /// <summary>
        /// When true, items still waiting at dispose are dropped; otherwise they are still processed.
        /// </summary>
        public bool DiscardRemainingOnDispose { get; set; }

        public event EventHandler<ProcessingFailedEventArgs<T>> ProcessingFailed;

        /// <summary>Adds an item; after dispose, or when the queue is full, the item is dropped.</summary>
        public void Enqueue(T task)
        {
            lock (_syncRoot)
            {
                if (_isDisposed || _pending.Count >= Capacity)
                {
                    return;
                }

                _pending.Enqueue(task);
                if (_activeWorkers < _workerCount)
                {
                    _activeWorkers++;
                    ThreadPool.QueueUserWorkItem(_ => Work());
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                T task;
                lock (_syncRoot)
                {
                    if (_pending.Count == 0)
                    {
                        _activeWorkers--;
                        return;
                    }
                    task = _pending.Dequeue();
                }

                try
                {
                    _processor(task);
                }
                catch (Exception ex)
                {
                    OnProcessingFailed(task, ex);
                }
            }
        }

        protected virtual void OnProcessingFailed(T task, Exception exception)
        {
            var handler = ProcessingFailed;
            try
            {
                if (handler != null)
                {
                    handler(this, new ProcessingFailedEventArgs<T>(task, exception));
                }
                else
                {
                    Log.Error(TallerelLogEvents.ProcessingFailed, "Processing of a queued item failed.", exception);
                }
            }
            catch (Exception handlerError)
            {
                Log.Error(TallerelLogEvents.ProcessingFailed, "A ProcessingFailed handler failed.", handlerError);
            }
        }

        /// <summary>
        /// Stops accepting items; does not wait for the item being processed.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                if (_isDisposed)
                {
                    return;
                }
                _isDisposed = true;
                if (DiscardRemainingOnDispose)
                {
                    _pending.Clear();
                }
            }
        }
    }
}
