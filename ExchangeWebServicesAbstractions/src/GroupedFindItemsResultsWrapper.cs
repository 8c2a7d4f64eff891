using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes a page of GroupedFindItemsResults through the base type; the items are wrapped
    /// through the service once, when the wrapper is created. Items lists the items of all groups
    /// in group order; a grouped search returns no highlight terms.
    /// </summary>
    /// <typeparam name="TBase">The type the items are exposed as.</typeparam>
    /// <typeparam name="TNative">The type of the items found.</typeparam>
    public class GroupedFindItemsResultsWrapper<TBase, TNative> : GroupedFindItemsResultsBase<TBase>
        where TBase : ItemBase
        where TNative : Item
    {
        private readonly GroupedFindItemsResults<TNative> _results;

        private readonly Collection<IGrouping<string, TBase>> _itemGroups;

        private readonly Collection<TBase> _items;

        public GroupedFindItemsResultsWrapper(GroupedFindItemsResults<TNative> results, AbstractExchangeServiceWrapper service)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _results = results;
            var groupedItems = results.ItemGroups
                .SelectMany(g => g.Items.Select(x => new { g.GroupIndex, Item = service.CreateWrapperFor<TBase>(x) }))
                .ToList();
            _items = new Collection<TBase>(groupedItems.Select(x => x.Item).ToList());
            _itemGroups = new Collection<IGrouping<string, TBase>>(groupedItems.GroupBy(x => x.GroupIndex, x => x.Item).ToList());
        }

        public override int TotalCount => _results.TotalCount;

        public override int? NextPageOffset => _results.NextPageOffset;

        public override bool MoreAvailable => _results.MoreAvailable;

        public override Collection<TBase> Items => _items;

        public override Collection<HighlightTerm> HighlightTerms => new Collection<HighlightTerm>();

        public override Collection<IGrouping<string, TBase>> ItemGroups => _itemGroups;

        public override IEnumerator<TBase> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
