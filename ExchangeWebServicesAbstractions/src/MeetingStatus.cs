/*
 * Meeting states with fixed integers; every nonzero value includes the 1 bit.
 */
namespace ExchangeWebServicesAbstractions
{
    public enum MeetingStatus
    {
        NonMeeting = 0,
        Meeting = 1,
        MeetingReceived = 3,
        MeetingCanceled = 5,
        MeetingReceivedAndCanceled = 7
    }
}
