using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Wraps the decline response to a meeting request.
    /// </summary>
    public class DeclineMeetingInvitationMessageWrapper : CalendarResponseMessageWrapper<MeetingResponse>
    {
        public DeclineMeetingInvitationMessageWrapper(DeclineMeetingInvitationMessage message, AbstractExchangeServiceWrapper service)
            : base(message, service)
        {
        }
    }
}
