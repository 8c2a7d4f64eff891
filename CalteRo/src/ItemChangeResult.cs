using System.Collections.Generic;
using ExchangeWebServicesAbstractions;

namespace CalteRo
{
    /// <summary>
    /// The changes found by one scan, oldest first, and the sync state to continue from.
    /// </summary>
    public class ItemChangeResult
    {
        public ICollection<ItemChangeBase> Changes { get; set; } = new List<ItemChangeBase>();

        public string SyncState { get; set; }
    }
}
