using System;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents flags that apply to property definitions.
    /// </summary>
    [Flags]
    public enum PropertyDefinitionFlags
    {
        /// <summary>
        /// Property has no particular property.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// If the setter defines a property in AutoInstantiatedProperties,
        /// EWS itself will instantiate the property; otherwise ServiceObject
        /// does it by calling the constructor defined via the PropertyDefinition.
        /// </summary>
        AutoInstantiateOnRead = 0x1,

        /// <summary>
        /// This flag refers to reusing the internal getter implementation. This
        /// is useful for properties where the name and the type change but the
        /// internal implementation remains the same.  If crossing type hierarchies,
        /// the target implementation must cast the incoming values.
        /// </summary>
        ReuseInstance = 0x2,

        /// <summary>
        /// Property can be set.
        /// </summary>
        CanSet = 0x4,

        /// <summary>
        /// Property can be updated.
        /// </summary>
        CanUpdate = 0x8,

        /// <summary>
        /// Property can be deleted.
        /// </summary>
        CanDelete = 0x10,

        /// <summary>
        /// Property can be queried.
        /// </summary>
        CanFind = 0x20,

        /// <summary>
        /// Property must be loaded explicitly in the custom property collection.
        /// </summary>
        MustBeExplicitlyLoaded = 0x40,

        /// <summary>
        /// If the collection type supports update, enable the set on the property
        /// </summary>
        UpdateCollectionItems = 0x80
    }
}
