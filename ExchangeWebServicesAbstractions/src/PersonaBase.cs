using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a persona: a person, distribution list, room or resource of the address book.
    /// </summary>
    public abstract class PersonaBase : ServiceObjectBase
    {
        /// <summary>
        /// Gets the id of the persona.
        /// </summary>
        public virtual ItemId PersonaId { get; }

        /// <summary>
        /// Gets the type of the persona.
        /// </summary>
        public virtual PersonaType PersonaType { get; }
    }
}
