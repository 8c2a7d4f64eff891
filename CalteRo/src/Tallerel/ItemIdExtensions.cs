using Microsoft.Exchange.WebServices.Data;

namespace Tallerel
{
    public static class ItemIdExtensions
    {
        /// <summary>The id and change key for logs; "(null)" for no id.</summary>
        public static string ToDebugString(this ItemId id)
        {
            if (id == null)
            {
                return "(null)";
            }
            return string.IsNullOrEmpty(id.ChangeKey) ? id.UniqueId : id.UniqueId + " (ChangeKey " + id.ChangeKey + ")";
        }
    }
}
