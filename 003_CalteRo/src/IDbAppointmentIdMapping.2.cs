using System;
using System.Collections.Generic;
using Tallerel;

namespace CalteRo
{
    public interface IDbAppointmentIdMapping : IDisposable
    {
        /// <summary>
        /// Looks up the stored mapping entry for an EWS item id; false when none is stored.
        /// </summary>
        bool TryGetExchangeAppointmentId(string ewsId, out ExchangeAppointmentIdMapEntry entry);

        void SaveExchangeAppointmentId(string ewsId, ExchangeAppointmentIdMapEntry value);

        bool RemoveExchangeAppointmentId(string ewsId);

        /// <summary>
        /// Several EWS ids can share one clean global object id, so this returns a sequence.
        /// </summary>
        IEnumerable<ExchangeAppointmentIdMapEntry> GetExchangeAppointmentIdBy(string cleanGlobalObjectId);
        IEnumerable<KeyValuePair<string, ExchangeAppointmentIdMapEntry>> LoadAllExchangeAppointmentIds();
    }
}
