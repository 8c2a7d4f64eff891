using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes a page of FindFoldersResults through the base type; the folders are wrapped through
    /// the service once, when the wrapper is created.
    /// </summary>
    public class FindFoldersResultsWrapper : FindFoldersResultsBase
    {
        private readonly FindFoldersResults _results;

        private readonly Collection<FolderBase> _folders;

        public FindFoldersResultsWrapper(FindFoldersResults results, AbstractExchangeServiceWrapper service)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _results = results;
            _folders = new Collection<FolderBase>(results.Folders.Select(x => service.CreateWrapperFor(x)).ToList());
        }

        public override int TotalCount => _results.TotalCount;

        public override int? NextPageOffset => _results.NextPageOffset;

        public override bool MoreAvailable => _results.MoreAvailable;

        public override Collection<FolderBase> Folders => _folders;
    }
}
