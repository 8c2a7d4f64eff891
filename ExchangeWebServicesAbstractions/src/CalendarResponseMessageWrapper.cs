using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped response message.
    /// </summary>
    /// <typeparam name="TMessageNative">The type of the message the response becomes once saved or sent.</typeparam>
    public class CalendarResponseMessageWrapper<TMessageNative> : CalendarResponseMessageBase<MeetingResponseBase> where TMessageNative : EmailMessage
    {
        private readonly CalendarResponseMessage<TMessageNative> _message;

        /// <summary>
        /// The service is not used by the response message itself; it is taken so that every
        /// wrapper the service creates has the same constructor shape.
        /// </summary>
        public CalendarResponseMessageWrapper(CalendarResponseMessage<TMessageNative> message, AbstractExchangeServiceWrapper service)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _message = message;
        }

        public override MessageBody Body
        {
            get => _message.Body;
            set => _message.Body = value;
        }

        public override CalendarActionResults Save() => _message.Save();

        public override CalendarActionResults Save(FolderId destinationFolderId) => _message.Save(destinationFolderId);

        public override CalendarActionResults Save(WellKnownFolderName destinationFolderName) => _message.Save(destinationFolderName);

        public override CalendarActionResults Send() => _message.Send();

        public override CalendarActionResults SendAndSaveCopy() => _message.SendAndSaveCopy();

        public override CalendarActionResults SendAndSaveCopy(FolderId destinationFolderId) => _message.SendAndSaveCopy(destinationFolderId);

        public override CalendarActionResults SendAndSaveCopy(WellKnownFolderName destinationFolderName) => _message.SendAndSaveCopy(destinationFolderName);
    }
}
