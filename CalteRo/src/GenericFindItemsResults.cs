/*
 * Presents an in-memory sequence as one complete page of find-items results, with no highlight
 * terms, no further pages and no next offset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public class GenericFindItemsResults<TItem> : FindItemsResultsBase<TItem> where TItem : ItemBase
    {
        private readonly IEnumerable<TItem> _items;

        /// <summary>
        /// Counts by enumerating the sequence on every call, so a lazy query runs again each time.
        /// </summary>
        public override int TotalCount { get { return _items.Count(); } }
        public override Collection<HighlightTerm> HighlightTerms { get { return new Collection<HighlightTerm>(); } }
        /// <summary>
        /// Each access builds a new collection from a fresh enumeration, so changes to the returned
        /// collection don't affect these results.
        /// </summary>
        public override Collection<TItem> Items { get { return new Collection<TItem>(_items.ToList()); } }
        public override bool MoreAvailable { get { return false; } }
        public override int? NextPageOffset { get { return null; } }

        /// <summary>
        /// Defaults to an empty result set.
        /// </summary>
        public GenericFindItemsResults() : this(Enumerable.Empty<TItem>())
        {
        }

        public GenericFindItemsResults(IEnumerable<TItem> items)
        {
            _items = items;
        }

        public override IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

}
