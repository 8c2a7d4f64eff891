/*
 * Finds every item in a folder that matches a filter, paging ids 100 at a time, then binds only
 * the appointment items with the requested property set.
 */
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public static class AppointmentSearcher
    {
        public static IEnumerable<AppointmentBase> Search(ExchangeBaseService service, FolderId folderId, SearchFilter searchFilter, PropertySet propertySet)
        {
            // Only ids are fetched while paging; the full property set is loaded once, by the
            // bind.
            var view = new ItemView(100) {PropertySet = PropertySet.IdOnly};

            var results = new List<ItemBase>();

            FindItemsResultsBase<ItemBase> findResults;
            do
            {
                // Each page starts at the count gathered so far, and the loop ends when that count
                // reaches the server's reported total.
                view.Offset = results.Count;
                findResults = service.FindItems(folderId, searchFilter, view);
                results.AddRange(findResults);
            } while (results.Count < findResults.TotalCount);

            return AppointmentBinder.BindAll(service, results.OfType<AppointmentBase>(), propertySet);
        }
    }
}
