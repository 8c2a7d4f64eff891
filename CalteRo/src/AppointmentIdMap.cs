/*
 * Abstract map from EWS item ids to appointment id entries, with a second lookup by clean global
 * object id. Subclasses supply the storage, and this base adds a deletion check built on the id's
 * own mapping lookup, plus non-generic enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalteRo
{
    public abstract class AppointmentIdMap :IEnumerable<KeyValuePair<string, ExchangeAppointmentIdMapEntry>>, IDisposable
    {
        public abstract bool Remove(string ewsId);
        public abstract bool TryGetByEwsId(string ewsId, out ExchangeAppointmentIdMapEntry entry);
        public abstract IEnumerable<ExchangeAppointmentIdMapEntry> GetByCleanGlobalObjectId(string cleanGlobalObjectId);

        public abstract ExchangeAppointmentIdMapEntry this[string ewsId] {get;set;}
        public abstract IEnumerator<KeyValuePair<string, ExchangeAppointmentIdMapEntry>> GetEnumerator();

        public bool HasAppointmentBeenDeleted(string ownerSmptAddress, ExchangeAppointmentId id)
        {
            try
            {
                // Only mappings recorded for the given owner count, with the mailbox compared
                // case-insensitively and entries without a mailbox skipped; the last of them
                // decides.
                var lastMapping = id
                    .GetIdMappings(this)
                    .Where(x => x.MailboxSmtpAddress != null && x.MailboxSmtpAddress.Equals(ownerSmptAddress, StringComparison.OrdinalIgnoreCase))
                    .LastOrDefault();

                return lastMapping != null && lastMapping.IsDeleted;
            }
            catch (Exception e)
            {
                // Any failure while looking up mappings is logged and reported as not deleted.
                Tallerel.Log.Error(Tallerel.EwsLogEvents.GetIdMappingFailed, "An error occurred when Invoking GetIdMapping.", new {ownerSmptAddress}, e);
                return false;
            }
        }

        public virtual void Dispose()
        {
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
