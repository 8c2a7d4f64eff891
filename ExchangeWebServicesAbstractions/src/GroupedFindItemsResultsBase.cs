using System.Collections.ObjectModel;
using System.Linq;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents one page of the results of a grouped search for items. As a
    /// <see cref="FindItemsResultsBase{TItem}"/> it yields the items of all groups in order.
    /// </summary>
    /// <typeparam name="TItem">The type of the items found.</typeparam>
    public abstract class GroupedFindItemsResultsBase<TItem> : FindItemsResultsBase<TItem> where TItem : ItemBase
    {
        /// <summary>
        /// Gets the groups of this page, each keyed by its group index.
        /// </summary>
        public abstract Collection<IGrouping<string, TItem>> ItemGroups { get; }
    }
}
