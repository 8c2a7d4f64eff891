/*
 * Disposable storage session for the map from EWS item ids to appointment id entries, with lookup
 * by clean global object id; BaseDatabaseAppointmentIdMap opens one for each retry attempt and
 * disposes it afterward.
 */
using System;
using System.Collections.Generic;

namespace CalteRo
{
    public interface IDbAppointmentIdMapping:
        IDisposable
    {
        void SaveExchangeAppointmentId(string ewsId, ExchangeAppointmentIdMapEntry value);
        bool TryGetExchangeAppointmentId(string ewsId, out ExchangeAppointmentIdMapEntry appointmentId);
        IEnumerable<KeyValuePair<string, ExchangeAppointmentIdMapEntry>> LoadAllExchangeAppointmentIds();
        bool RemoveExchangeAppointmentId(string ewsId);
        IEnumerable<ExchangeAppointmentIdMapEntry> GetExchangeAppointmentIdBy(string cleanGlobalObjectId);
    }
}
