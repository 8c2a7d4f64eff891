using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents one page of the results of a search for folders; enumerating it yields the folders of the page.
    /// </summary>
    public abstract class FindFoldersResultsBase : IEnumerable<FolderBase>
    {
        /// <summary>
        /// Gets the total number of folders matching the search on the server.
        /// </summary>
        public abstract int TotalCount { get; }

        /// <summary>
        /// Gets the offset of the next page, or null when there is none.
        /// </summary>
        public abstract int? NextPageOffset { get; }

        /// <summary>
        /// Gets a value indicating whether more folders are available on the server.
        /// </summary>
        public abstract bool MoreAvailable { get; }

        /// <summary>
        /// Gets the folders of this page.
        /// </summary>
        public abstract Collection<FolderBase> Folders { get; }

        public IEnumerator<FolderBase> GetEnumerator()
        {
            return Folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
