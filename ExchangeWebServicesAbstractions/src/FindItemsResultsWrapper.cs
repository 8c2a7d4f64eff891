using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes a page of FindItemsResults through the base type; the items are wrapped through the
    /// service once, when the wrapper is created.
    /// </summary>
    /// <typeparam name="TBase">The type the items are exposed as.</typeparam>
    /// <typeparam name="TNative">The type of the items found.</typeparam>
    public class FindItemsResultsWrapper<TBase, TNative> : FindItemsResultsBase<TBase>
        where TBase : ItemBase
        where TNative : Item
    {
        private readonly FindItemsResults<TNative> _results;

        private readonly Collection<TBase> _items;

        public FindItemsResultsWrapper(FindItemsResults<TNative> results, AbstractExchangeServiceWrapper service)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _results = results;
            _items = new Collection<TBase>(results.Items.Select(x => service.CreateWrapperFor<TBase>(x)).ToList());
        }

        public override int TotalCount => _results.TotalCount;

        public override int? NextPageOffset => _results.NextPageOffset;

        public override bool MoreAvailable => _results.MoreAvailable;

        public override Collection<TBase> Items => _items;

        public override Collection<HighlightTerm> HighlightTerms => _results.HighlightTerms;

        public override IEnumerator<TBase> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
