using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes an ItemChange through the base type; the item is wrapped through the service once,
    /// when the wrapper is created.
    /// </summary>
    public class ItemChangeWrapper : ItemChangeBase
    {
        private readonly ItemChange _change;

        private readonly ItemBase _item;

        public ItemChangeWrapper(ItemChange change, AbstractExchangeServiceWrapper service)
        {
            if (change == null) throw new ArgumentNullException(nameof(change));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _change = change;
            _item = service.CreateWrapperFor(change.Item);
        }

        public override ChangeType ChangeType => _change.ChangeType;

        public override ItemBase Item => _item;

        public override ItemId ItemId => _change.ItemId;
    }
}
