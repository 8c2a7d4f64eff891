/*
 * Adapts a FindPeopleResults to FindPeopleResultsBase. Each persona is wrapped in a PersonaWrapper
 * bound to the given service once, in the constructor, and that list is reused afterwards;
 * TotalCount is read from the native results on every call.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Exposes FindPeopleResults through the base type; the personas are wrapped once, when the
    /// wrapper is created.
    /// </summary>
    public class FindPeopleResultsWrapper : FindPeopleResultsBase
    {
        private readonly FindPeopleResults _results;

        private readonly Collection<PersonaBase> _personas;

        public FindPeopleResultsWrapper(FindPeopleResults results, AbstractExchangeServiceWrapper service)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _results = results;
            // ToList wraps all personas right here, so enumerating Personas again yields the same
            // wrapper objects. The cast lets the list be typed as the base.
            _personas = new Collection<PersonaBase>(results.Personas.Select(x => (PersonaBase)new PersonaWrapper(x, service)).ToList());
        }

        public override Collection<PersonaBase> Personas => _personas;

        public override int TotalCount => _results.TotalCount;
    }
}
