/*
 * Wraps an action so that disposing runs it, and only once.
 */
using System;
using System.Threading;

namespace Tallerel
{
    /// <summary>
    /// Runs an action when disposed (once).
    /// </summary>
    public class Disposable : IDisposable
    {
        private Action _onDispose;

        public Disposable(Action onDispose)
        {
            _onDispose = onDispose ?? throw new ArgumentNullException(nameof(onDispose));
        }

        public void Dispose()
        {
            // The atomic swap to null lets only the first Dispose call run the action, even under
            // concurrent calls.
            Interlocked.Exchange(ref _onDispose, null)?.Invoke();
        }
    }
}
