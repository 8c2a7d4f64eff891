using System.Collections.Concurrent;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// The base of the services that wrap an ExchangeService. Every item, folder and response
    /// message the service hands out is wrapped through the CreateWrapperFor methods, so a subclass
    /// can change the wrappers of all of them in one place.
    /// </summary>
    public abstract class AbstractExchangeServiceWrapper : ExchangeBaseService, IExchangeServiceWrapper
    {
        private readonly ConcurrentDictionary<string, StreamingSubscriptionBase> _streamingSubscriptions = new ConcurrentDictionary<string, StreamingSubscriptionBase>();

        /// <summary>
        /// Gets the wrapped Exchange service.
        /// </summary>
        protected internal abstract ExchangeService Service { get; }

        /// <summary>
        /// Wraps an item by its runtime type: appointments, e-mail messages (meeting messages
        /// included) and contacts get their own wrappers, any other item the plain one. Does not
        /// use <see cref="Service"/>.
        /// </summary>
        protected internal virtual ItemBase CreateWrapperFor(Item item)
        {
            if (item == null) return null;

            var appointment = item as Appointment;
            if (appointment != null) return new AppointmentWrapper(appointment, this);

            var emailMessage = item as EmailMessage;
            if (emailMessage != null) return new EmailMessageWrapper(emailMessage, this);

            var contact = item as Contact;
            if (contact != null) return new ContactWrapper(contact, this);

            return new ItemWrapper(item, this);
        }

        /// <summary>
        /// Wraps an item through <see cref="CreateWrapperFor(Item)"/>, so an override of that
        /// method applies here too, and casts the wrapper.
        /// </summary>
        protected internal T CreateWrapperFor<T>(Item item) where T : ItemBase
        {
            return (T)CreateWrapperFor(item);
        }

        /// <summary>
        /// Wraps a folder; a calendar folder becomes a <see cref="CalendarFolderBase"/>.
        /// </summary>
        protected internal virtual FolderBase CreateWrapperFor(Folder folder)
        {
            if (folder == null) return null;

            var calendarFolder = folder as CalendarFolder;
            if (calendarFolder != null) return new CalendarFolderWrapper(calendarFolder, this);

            return new FolderWrapper(folder, this);
        }

        /// <summary>
        /// Wraps a response to a meeting request.
        /// </summary>
        protected internal virtual CalendarResponseMessageBase<MeetingResponseBase> CreateWrapperFor<TMessageNative>(CalendarResponseMessage<TMessageNative> message) where TMessageNative : EmailMessage
        {
            if (message == null) return null;

            var declineMessage = message as DeclineMeetingInvitationMessage;
            if (declineMessage != null) return new DeclineMeetingInvitationMessageWrapper(declineMessage, this);

            return new CalendarResponseMessageWrapper<TMessageNative>(message, this);
        }

        /// <summary>
        /// Looks up a streaming subscription made through this service by its id; null when unknown
        /// or unsubscribed.
        /// </summary>
        public StreamingSubscriptionBase GetStreamingSubscriptionById(string subscriptionId)
        {
            StreamingSubscriptionBase subscription;
            return _streamingSubscriptions.TryGetValue(subscriptionId, out subscription) ? subscription : null;
        }

        internal void RegisterStreamingSubscription(StreamingSubscriptionBase subscription)
        {
            _streamingSubscriptions[subscription.Id] = subscription;
        }

        internal void UnregisterStreamingSubscription(StreamingSubscriptionBase subscription)
        {
            StreamingSubscriptionBase removed;
            _streamingSubscriptions.TryRemove(subscription.Id, out removed);
        }
    }
}
