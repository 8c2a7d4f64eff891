using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the results of a search for personas; enumerating it yields the personas found.
    /// </summary>
    public abstract class FindPeopleResultsBase : IEnumerable<PersonaBase>
    {
        /// <summary>
        /// Gets the personas found.
        /// </summary>
        public abstract Collection<PersonaBase> Personas { get; }

        /// <summary>
        /// Gets the total number of personas matching the search.
        /// </summary>
        public abstract int TotalCount { get; }

        public IEnumerator<PersonaBase> GetEnumerator()
        {
            return Personas.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
