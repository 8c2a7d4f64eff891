/*
 * Id map backed by database sessions from CreateDb. Every operation runs inside Executor.Retry
 * with three attempts, and each attempt opens and disposes its own session, so a failed attempt
 * starts from a fresh one. Reads, writes, removals and full loads all follow this pattern; a write
 * also logs its failure with both ids before rethrowing.
 */
using System;
using System.Collections.Generic;
using Tallerel;
using Tallerel.Utils;
 
namespace CalteRo
{
    public abstract class BaseDatabaseAppointmentIdMap : AppointmentIdMap
    {
        protected abstract IDbAppointmentIdMapping CreateDb();

        public override bool Remove(string ewsId)
        {
            return Executor<bool>.Retry(
                attempts: 3, 
                action: () =>
                {
                    using (var db = this.CreateDb())
                    {
                        return db.RemoveExchangeAppointmentId(ewsId);
                    }
                });
        }

        public override bool TryGetByEwsId(string ewsId, out ExchangeAppointmentIdMapEntry entry)
        {
            // A lambda cannot assign an out parameter, so the entry is captured in this local and
            // copied out after the retries finish.
            ExchangeAppointmentIdMapEntry retrievedEntry = null; 
            bool result = Executor<bool>.Retry(
                attempts: 3, 
                action: () =>
                {
                    using (var db = this.CreateDb())
                    {
                        return db.TryGetExchangeAppointmentId(ewsId, out retrievedEntry);
                    }
                });
            entry = retrievedEntry;
            return result;
        }

        public override IEnumerable<ExchangeAppointmentIdMapEntry> GetByCleanGlobalObjectId(string cleanGlobalObjectId)
        {
            return Executor<IEnumerable<ExchangeAppointmentIdMapEntry>>.Retry(
                attempts: 3,
                action: () =>
                {
                    using (var db = this.CreateDb())
                    {
                        return db.GetExchangeAppointmentIdBy(cleanGlobalObjectId);
                    }
                });
        }

        public override ExchangeAppointmentIdMapEntry this[string ewsId]
        {
            get
            {
                ExchangeAppointmentIdMapEntry value;
                // A missing key throws KeyNotFoundException carrying the EWS id, as a dictionary
                // indexer does; TryGetByEwsId is the way to probe.
                if (!this.TryGetByEwsId(ewsId, out value))
                {
                    throw new KeyNotFoundException(ewsId);
                }

                return value;
            }
            set
            {
                try
                {
                    // The lambda returns the saved value only because Retry needs a result type;
                    // the setter ignores it.
                    Executor<ExchangeAppointmentIdMapEntry>.Retry(
                        attempts: 3, 
                        action: () =>
                        {
                            using (var db = this.CreateDb())
                            {
                                db.SaveExchangeAppointmentId(ewsId, value);
                                return value;
                            }
                        });
                }
                catch (Exception e)
                {
                    // A failure that outlasts the retries is logged with the EWS id and the clean
                    // global object id, then rethrown unchanged.
                    Log.Error(
                        EwsLogEvents.SaveExchangeAppointmentIdFailed,
                        "SaveExchangeAppointmentId failed", 
                        new
                        {
                            ewsId, 
                            cleanGlobalObjectId = value.CleanGlobalObjectId.Id
                        },
                        e);
                    throw;
                }
            }
        }

        public override IEnumerator<KeyValuePair<string, ExchangeAppointmentIdMapEntry>> GetEnumerator()
        {
            // Loads every entry through one session and returns an enumerator over the loaded
            // sequence.
            return Executor<IEnumerable<KeyValuePair<string, ExchangeAppointmentIdMapEntry>>>.Retry(
                attempts: 3, 
                action: () =>
                {
                    using (var db = this.CreateDb())
                    {
                        return db.LoadAllExchangeAppointmentIds();
                    }
                }).GetEnumerator();
        }
    }
}
