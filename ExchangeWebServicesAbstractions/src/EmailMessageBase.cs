namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents an e-mail message, including meeting requests, responses and cancellations.
    /// </summary>
    public abstract class EmailMessageBase : ItemBase
    {
    }
}
