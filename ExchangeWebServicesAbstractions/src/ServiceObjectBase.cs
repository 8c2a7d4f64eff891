using System;
using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// The base abstraction of the EWS service objects (items, folders, personas).
    /// </summary>
    public abstract class ServiceObjectBase
    {
        /// <summary>
        /// Gets the service this object was bound or created through.
        /// </summary>
        public virtual ExchangeBaseService Service { get; }

        /// <summary>
        /// Loads the first class properties of this object.
        /// </summary>
        public virtual void Load()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the specified set of properties of this object.
        /// </summary>
        /// <param name="propertySet">The properties to load.</param>
        public virtual void Load(PropertySet propertySet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tries to get the value of a property; returns false when the property is not loaded.
        /// </summary>
        /// <param name="propertyDefinition">The property to get.</param>
        /// <param name="propertyValue">The value of the property.</param>
        public virtual bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tries to get the value of a property as a <typeparamref name="T"/>; returns false when
        /// the property is not loaded.
        /// </summary>
        /// <param name="propertyDefinition">The property to get.</param>
        /// <param name="propertyValue">The value of the property.</param>
        public virtual bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the definitions of the properties loaded on this object.
        /// </summary>
        public virtual Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions()
        {
            throw new NotImplementedException();
        }
    }
}
