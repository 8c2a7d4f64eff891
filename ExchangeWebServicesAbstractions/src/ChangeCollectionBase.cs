using System.Collections;
using System.Collections.Generic;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the changes returned by one synchronization call.
    /// </summary>
    /// <typeparam name="TChange">The type of the changes.</typeparam>
    public abstract class ChangeCollectionBase<TChange> : IEnumerable<TChange>
    {
        /// <summary>
        /// Gets the number of changes.
        /// </summary>
        public abstract int Count { get; }

        /// <summary>
        /// Gets the change at the specified index.
        /// </summary>
        public abstract TChange this[int index] { get; }

        /// <summary>
        /// Gets the sync state to pass to the next synchronization call.
        /// </summary>
        public abstract string SyncState { get; }

        /// <summary>
        /// Gets a value indicating whether more changes are available on the server.
        /// </summary>
        public abstract bool MoreChangesAvailable { get; }

        public abstract IEnumerator<TChange> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
