namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a contact.
    /// </summary>
    public abstract class ContactBase : ItemBase
    {
    }
}
