namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the response of an attendee to a meeting request.
    /// </summary>
    public abstract class MeetingResponseBase : EmailMessageBase
    {
    }
}
