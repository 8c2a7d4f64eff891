namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the response to the binding of one item.
    /// </summary>
    public abstract class GetItemResponseBase : ServiceResponseBase
    {
        /// <summary>
        /// Gets the item bound, or null when the binding failed.
        /// </summary>
        public virtual ItemBase Item { get; }
    }
}
