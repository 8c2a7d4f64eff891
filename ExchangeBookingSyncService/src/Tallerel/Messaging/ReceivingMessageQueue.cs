using System;
using System.Messaging;
using System.Threading;

namespace Tallerel.Messaging
{
    /// <summary>
    /// Takes the messages of one type off their queue (see <see cref="SimpleMessageQueue.MessagesFor{T}"/>)
    /// on a background receive loop and raises <see cref="MessageReceived"/> for each, until disposed.
    /// The loop starts with the first handler, so no message is taken before somebody listens.
    /// </summary>
    public class ReceivingMessageQueue<T> : DisposableObject
    {
        private const int Idle = 0, Waiting = 1, Stopped = 2;

        private static readonly TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

        private readonly MessageQueue _queue;
        private readonly Thread _receiveLoop;
        private EventHandler<MessageReceivedEventArgs<T>> _messageReceived;
        private bool _started;
        private int _state;

        internal ReceivingMessageQueue(MessageQueue queue)
        {
            _queue = queue;
            _receiveLoop = new Thread(ReceiveLoop) { IsBackground = true, Name = "Receiving " + queue.Path };
        }

        /// <summary>Raised on the receive loop, once per message.</summary>
        public event EventHandler<MessageReceivedEventArgs<T>> MessageReceived
        {
            add
            {
                lock (_receiveLoop)
                {
                    _messageReceived += value;
                    if (!_started && !IsDisposed)
                    {
                        _started = true;
                        _receiveLoop.Start();
                    }
                }
            }
            remove
            {
                lock (_receiveLoop)
                {
                    _messageReceived -= value;
                }
            }
        }

        private void ReceiveLoop()
        {
            // Waiting marks the only time Dispose may interrupt the loop: while it waits for a message.
            while (Interlocked.CompareExchange(ref _state, Waiting, Idle) == Idle)
            {
                Message message;
                try
                {
                    message = Receive();
                }
                catch (ThreadInterruptedException)
                {
                    return;
                }

                if (Interlocked.CompareExchange(ref _state, Idle, Waiting) != Waiting)
                {
                    // Disposed just as the wait ended: clear the interrupt that came too late, then
                    // hand on what was received, since it is already off the queue.
                    try
                    {
                        Thread.Sleep(0);
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    Publish(message);
                    return;
                }

                Publish(message);
            }
        }

        private Message Receive()
        {
            try
            {
                return _queue.Receive(ReceiveTimeout);
            }
            catch (MessageQueueException exception) when (exception.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout || exception.MessageQueueErrorCode == MessageQueueErrorCode.Generic)
            {
                // No message in time (Mono reports the timeout as a generic error).
                return null;
            }
            catch (Exception exception) when (!(exception is ThreadInterruptedException))
            {
                Log.Error(TallerelLogEvents.BackgroundActionFailed, "Receiving from message queue " + _queue.Path + " failed.", exception);
                SimpleMessageQueue.CloseIdleConnections();
                Thread.Sleep(RetryDelay);
                return null;
            }
        }

        private void Publish(Message message)
        {
            if (message == null)
            {
                return;
            }

            try
            {
                _messageReceived?.Invoke(this, new MessageReceivedEventArgs<T> { Message = SimpleMessageQueue.FromMessage<T>(message) });
            }
            catch (Exception exception)
            {
                Log.Error(TallerelLogEvents.BackgroundActionFailed, "A message received from message queue " + _queue.Path + " could not be handled.", exception);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            bool started;
            lock (_receiveLoop)
            {
                started = _started;
            }
            if (Interlocked.Exchange(ref _state, Stopped) == Waiting)
            {
                _receiveLoop.Interrupt();
            }
            if (started && Thread.CurrentThread != _receiveLoop)
            {
                _receiveLoop.Join();
            }

            _queue.Dispose();
            SimpleMessageQueue.CloseIdleConnections();
        }
    }
}
