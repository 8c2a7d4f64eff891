using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a response to a meeting request (accept, tentative or decline) that can be saved
    /// as a draft or sent.
    /// </summary>
    /// <typeparam name="TMessage">The type of the message the response becomes once saved or sent.</typeparam>
    public abstract class CalendarResponseMessageBase<TMessage> where TMessage : EmailMessageBase
    {
        /// <summary>
        /// Gets or sets the body of the response.
        /// </summary>
        public virtual MessageBody Body
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Saves the response in the Drafts folder.
        /// </summary>
        public virtual CalendarActionResults Save()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the response in the specified folder.
        /// </summary>
        public virtual CalendarActionResults Save(FolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the response in the specified well-known folder.
        /// </summary>
        public virtual CalendarActionResults Save(WellKnownFolderName destinationFolderName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the response without keeping a copy.
        /// </summary>
        public virtual CalendarActionResults Send()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the response and keeps a copy in Sent Items.
        /// </summary>
        public virtual CalendarActionResults SendAndSaveCopy()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the response and keeps a copy in the specified folder.
        /// </summary>
        public virtual CalendarActionResults SendAndSaveCopy(FolderId destinationFolderId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the response and keeps a copy in the specified well-known folder.
        /// </summary>
        public virtual CalendarActionResults SendAndSaveCopy(WellKnownFolderName destinationFolderName)
        {
            throw new NotImplementedException();
        }
    }
}
