/*
 * Adapts a native Persona to PersonaBase by forwarding loads and property reads to it and
 * reporting the wrapping service as Service. Its one piece of logic converts the persona's type,
 * which arrives as text, into the abstraction's enum.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped Persona; its PersonaType text is mapped to the
    /// <see cref="ExchangeWebServicesAbstractions.PersonaType"/> value of the same name, Unknown when there is none.
    /// </summary>
    public class PersonaWrapper : PersonaBase, IServiceObjectWrapper
    {
        private readonly Persona _persona;

        private readonly AbstractExchangeServiceWrapper _service;

        public PersonaWrapper(Persona persona, AbstractExchangeServiceWrapper service)
        {
            if (persona == null) throw new ArgumentNullException(nameof(persona));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _persona = persona;
            _service = service;
        }

        public override ExchangeBaseService Service => _service;

        /// <summary>
        /// This member is explicit, so the native persona stays off PersonaBase and is reached only
        /// through IServiceObjectWrapper.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _persona;

        public override void Load() { _persona.Load(); }

        public override void Load(PropertySet propertySet) { _persona.Load(propertySet); }

        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            return _persona.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            return _persona.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions()
        {
            return new Collection<PropertyDefinitionBase>(_persona.GetLoadedPropertyDefinitions().ToList());
        }

        public override ItemId PersonaId => _persona.Id;

        public override PersonaType PersonaType
        {
            get
            {
                PersonaType personaType;
                // The text is parsed again on every read and case is ignored, so a value that
                // differs from a member name only in letter case still maps to that member. Null,
                // empty or unmatched text yields Unknown instead of an exception.
                return Enum.TryParse(_persona.PersonaType, true, out personaType) ? personaType : PersonaType.Unknown;
            }
        }
    }
}
