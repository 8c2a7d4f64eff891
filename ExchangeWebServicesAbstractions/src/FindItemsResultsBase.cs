using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents one page of the results of a search for items; enumerating it yields the items of the page.
    /// </summary>
    /// <typeparam name="TItem">The type of the items found.</typeparam>
    public abstract class FindItemsResultsBase<TItem> : IEnumerable<TItem> where TItem : ItemBase
    {
        /// <summary>
        /// Gets the total number of items matching the search on the server.
        /// </summary>
        public abstract int TotalCount { get; }

        /// <summary>
        /// Gets the offset of the next page, or null when there is none.
        /// </summary>
        public abstract int? NextPageOffset { get; }

        /// <summary>
        /// Gets a value indicating whether more items are available on the server.
        /// </summary>
        public abstract bool MoreAvailable { get; }

        /// <summary>
        /// Gets the items of this page.
        /// </summary>
        public abstract Collection<TItem> Items { get; }

        /// <summary>
        /// Gets the terms highlighted by a query string search.
        /// </summary>
        public abstract Collection<HighlightTerm> HighlightTerms { get; }

        public abstract IEnumerator<TItem> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
