using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes a ChangeCollection through the base type; the changes are wrapped once, when the
    /// wrapper is created. Only item changes have a wrapper; any other type of change throws
    /// NotSupportedException.
    /// </summary>
    /// <typeparam name="TBase">The type the changes are exposed as.</typeparam>
    /// <typeparam name="TNative">The type of the changes.</typeparam>
    public class ChangeCollectionWrapper<TBase, TNative> : ChangeCollectionBase<TBase>
        where TNative : Change
    {
        private readonly ChangeCollection<TNative> _changes;

        private readonly Collection<TBase> _wrappedChanges;

        public ChangeCollectionWrapper(ChangeCollection<TNative> changes, AbstractExchangeServiceWrapper service)
        {
            if (changes == null) throw new ArgumentNullException(nameof(changes));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _changes = changes;
            _wrappedChanges = new Collection<TBase>(changes.Select(x => Wrap(x, service)).ToList());
        }

        private static TBase Wrap(TNative change, AbstractExchangeServiceWrapper service)
        {
            var itemChange = change as ItemChange;
            if (itemChange != null) return (TBase)(object)new ItemChangeWrapper(itemChange, service);

            throw new NotSupportedException("No wrapper for " + change.GetType().Name);
        }

        public override int Count => _wrappedChanges.Count;

        public override TBase this[int index] => _wrappedChanges[index];

        public override string SyncState => _changes.SyncState;

        public override bool MoreChangesAvailable => _changes.MoreChangesAvailable;

        public override IEnumerator<TBase> GetEnumerator()
        {
            return _wrappedChanges.GetEnumerator();
        }
    }
}
