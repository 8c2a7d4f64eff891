using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a change of an item found by a synchronization call.
    /// </summary>
    public abstract class ItemChangeBase
    {
        /// <summary>
        /// Gets the type of the change: create, update, delete or read flag change.
        /// </summary>
        public virtual ChangeType ChangeType { get; }

        /// <summary>
        /// Gets the item that changed; null for a deletion.
        /// </summary>
        public virtual ItemBase Item { get; }

        /// <summary>
        /// Gets the id of the item that changed.
        /// </summary>
        public virtual ItemId ItemId { get; }
    }
}
