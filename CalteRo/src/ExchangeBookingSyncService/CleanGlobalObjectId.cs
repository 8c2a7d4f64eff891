/*
 * Serializable value pairing a clean global object id with an optional original occurrence start;
 * the constructor leaves the start null.
 */
using System;
 
namespace ExchangeBookingSyncService
{
    [Serializable]
    internal struct CleanGlobalObjectId
    {
        public string Id;
        public DateTime? OriginalOccurrenceStartTime;

        public CleanGlobalObjectId(string objectId)
        {
            Id = objectId;
            OriginalOccurrenceStartTime = null;
        }
    }
}
