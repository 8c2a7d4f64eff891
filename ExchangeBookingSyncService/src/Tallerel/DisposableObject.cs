using System;

namespace Tallerel
{
    /// <summary>
    /// Base class implementing the dispose pattern: derived classes override
    /// <see cref="Dispose(bool)"/> and check <see cref="IsDisposed"/>.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
