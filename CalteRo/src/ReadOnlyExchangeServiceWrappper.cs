/*
 * Wraps an Exchange service so that calls which would change mailbox data do not run. Each
 * overridden write method either does nothing and returns null, or throws
 * InvalidOperationException when ThrowOnWrites is set. When the base class wraps items and
 * calendar response messages, appointments and decline-invitation messages get read-only
 * subclasses instead. Their write methods log the call and then apply the same throw-or-ignore
 * rule. Each of these wrappers copies ThrowOnWrites when it is created, so changing the flag later
 * affects only wrappers created afterwards.
 */
using System;
using System.Collections.Generic;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using AppointmentWrapper = ExchangeWebServicesAbstractions.AppointmentWrapper;
using DeclineMeetingInvitationMessageWrapper = ExchangeWebServicesAbstractions.DeclineMeetingInvitationMessageWrapper;

namespace CalteRo
{
    /// <summary>
    /// Only the overloads overridden below are intercepted; any base write method not overridden
    /// here still runs as in EnhancedExchangeServiceWrapper.
    /// </summary>
    public class ReadOnlyExchangeServiceWrappper
        : EnhancedExchangeServiceWrapper {
            /// <summary>
            /// Initializes a new instance of the <see cref="ReadOnlyExchangeServiceWrappper"/> class.
            /// </summary>
            /// <param name="service">The underlying, logical ExchangeService object being wrapped.</param>
            public ReadOnlyExchangeServiceWrappper(ExchangeService service) : base(service) {
            }


            /// <summary>
            /// False, the default, means blocked writes are skipped silently and return null; true
            /// means they throw InvalidOperationException. The service methods read it at each
            /// call, while the nested wrappers keep the value they had when created.
            /// </summary>
            public bool ThrowOnWrites { get; set;}
            
            /// <summary>
            /// Only Appointment instances get a ReadOnlyAppointmentWrapper, bound to this service
            /// wrapper and given the current flag. Every other item type goes to the base wrapping,
            /// so only appointments get the blocked item methods defined below.
            /// </summary>
            protected override ExchangeWebServicesAbstractions.ItemBase CreateWrapperFor(Item item) {
                if(item is Appointment appointment)
                    return new ReadOnlyAppointmentWrapper(appointment, this) { ThrowOnWrites = ThrowOnWrites };
                return base.CreateWrapperFor(item);
            }
            /// <summary>
            /// Same substitution for calendar response messages: only a
            /// DeclineMeetingInvitationMessage gets the read-only wrapper, and any other response
            /// type gets the base wrapper's result.
            /// </summary>
            protected override ExchangeWebServicesAbstractions.CalendarResponseMessageBase<ExchangeWebServicesAbstractions.MeetingResponseBase> CreateWrapperFor<TMessageNative>(CalendarResponseMessage<TMessageNative> message) {
                if(message is DeclineMeetingInvitationMessage declineMeetingInvitationMessage)
                    return new ReadOnlyDeclineMeetingInvitationMessageWrapper(declineMeetingInvitationMessage, this)
                        { ThrowOnWrites = ThrowOnWrites };

                return base.CreateWrapperFor(message);
            }
            /// <summary>
            /// With ThrowOnWrites false nothing is deleted and null is returned instead of a
            /// response collection. The ids are never read, so a null or empty list gives the same
            /// result.
            /// </summary>
            public override ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode,
                AffectedTaskOccurrence? affectedTaskOccurrences) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// The overload with read-receipt suppression follows the same rule, so the extra flag
            /// has no effect.
            /// </summary>
            public override ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode,
                AffectedTaskOccurrence? affectedTaskOccurrences, bool suppressReadReceipt) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// Conversation-level delete is skipped the same way, whatever sync times or context
            /// folder are given.
            /// </summary>
            public override ServiceResponseCollection<ServiceResponse> DeleteItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs,
                FolderId contextFolderId, DeleteMode deleteMode) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }


            /// <summary>
            /// Delegate changes are blocked too; the caller gets null instead of a collection of
            /// per-delegate responses.
            /// </summary>
            public override System.Collections.ObjectModel.Collection<DelegateUserResponse> AddDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope,
                IEnumerable<DelegateUser> delegateUsers) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// The params form of AddDelegates mirrors the IEnumerable overload, so neither path
            /// reaches the base implementation.
            /// </summary>
            public override System.Collections.ObjectModel.Collection<DelegateUserResponse> AddDelegates(Mailbox mailbox, MeetingRequestsDeliveryScope? meetingRequestsDeliveryScope,
                params DelegateUser[] delegateUsers) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// Archiving takes items out of their folder, so it is treated as a write and returns
            /// null.
            /// </summary>
            public override ServiceResponseCollection<ArchiveItemResponse> ArchiveItems(IEnumerable<ItemId> itemIds, FolderId sourceFolderId) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// Copying creates new items, so it is blocked even though the source items would be
            /// left unchanged.
            /// </summary>
            public override ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// returnNewItemIds makes no difference here: no copy is made, so there are no new ids
            /// and the result is null.
            /// </summary>
            public override ServiceResponseCollection<MoveCopyItemResponse> CopyItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool returnNewItemIds) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// Conversation copies are blocked like item copies, whatever the source and
            /// destination folders.
            /// </summary>
            public override ServiceResponseCollection<ServiceResponse> CopyItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs,
                FolderId contextFolderId, FolderId destinationFolderId) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }



            /// <summary>
            /// Moves are blocked and return null, so a caller expecting per-item responses gets
            /// nothing to iterate.
            /// </summary>
            public override ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// Even when the caller asks for the new ids, null is returned because nothing moved.
            /// </summary>
            public override ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId, bool returnNewItemIds) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// Conversation moves follow the same rule as item moves.
            /// </summary>
            public override ServiceResponseCollection<ServiceResponse> MoveItemsInConversations(IEnumerable<KeyValuePair<ConversationId, DateTime?>> idLastSyncTimePairs,
                FolderId contextFolderId, FolderId destinationFolderId) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// Batch update path: the pending changes on the given items are not sent, because the
            /// base UpdateItems is never called.
            /// </summary>
            public override ServiceResponseCollection<UpdateItemResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId,
                ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            /// <summary>
            /// The read-receipt variant of the batch update is blocked identically.
            /// </summary>
            public override ServiceResponseCollection<UpdateItemResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId,
                ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode,
                bool suppressReadReceipts) {
                if(ThrowOnWrites) throw new InvalidOperationException();
                return null!;
            }

            #region Inner Classes

            /// <summary>
            /// Each write override here first logs an info event with the appointment's summary and
            /// only then checks ThrowOnWrites. A blocked call is therefore recorded whether it is
            /// ignored or throws.
            /// </summary>
            private class ReadOnlyAppointmentWrapper : AppointmentWrapper {
                /// <summary>
                /// Set by CreateWrapperFor from the owning service wrapper's flag at creation; it
                /// does not follow later changes to that flag.
                /// </summary>
                internal bool ThrowOnWrites { get; set; }

                public ReadOnlyAppointmentWrapper(Appointment appointment, AbstractExchangeServiceWrapper wrapper) : base(appointment, wrapper) { }

                /// <summary>
                /// Each Update overload uses its own log event id, so the log shows which overload
                /// was called; the base Update is never called.
                /// </summary>
                public override void Update(ConflictResolutionMode conflictResolutionMode) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_209, "[ReadOnly] Update invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_210, "[ReadOnly] Update invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_211, "[ReadOnly] Update invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                /// <summary>
                /// None of the Save overloads calls the base Save; only the log entry and the
                /// optional throw happen, whichever folder or invitation mode is given.
                /// </summary>
                public override void Save() {
                    Log.Info(UncategorizedLogEvents.Uncategorized_212, "[ReadOnly] Save invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Save(FolderId parentFolderId) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_213, "[ReadOnly] Save invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_214, "[ReadOnly] Save invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Save(SendInvitationsMode sendInvitationsMode) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_215, "[ReadOnly] Save invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Save(WellKnownFolderName parentFolderName) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_216, "[ReadOnly] Save invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Save(WellKnownFolderName destinationFolderName, SendInvitationsMode sendInvitationsMode) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_217, "[ReadOnly] Save invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                /// <summary>
                /// The Delete overloads, including the one that takes a cancellations mode, only
                /// log; these overrides send no cancellations.
                /// </summary>
                public override void Delete(DeleteMode deleteMode) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_218, "[ReadOnly] Delete invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_219, "[ReadOnly] Delete invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Delete(DeleteMode deleteMode, bool suppressReadReceipts) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_220, "[ReadOnly] Delete invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                /// <summary>
                /// Meeting responses return null instead of CalendarActionResults, and even with
                /// sendResponse true no response is sent.
                /// </summary>
                public override CalendarActionResults Accept(bool sendResponse) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_221, "[ReadOnly] Accept invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// A tentative accept is handled exactly like Accept: logged, then ignored or
                /// thrown.
                /// </summary>
                public override CalendarActionResults AcceptTentatively(bool sendResponse) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_222, "[ReadOnly] AcceptTentatively invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// Declining is blocked the same way, so the attendee's response state is not
                /// changed by this call.
                /// </summary>
                public override CalendarActionResults Decline(bool sendResponse) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_223, "[ReadOnly] Decline invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// Copy returns null rather than a wrapper for a new item, since no item is
                /// created.
                /// </summary>
                public override ExchangeWebServicesAbstractions.ItemBase Copy(FolderId destinationFolderId) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_224, "[ReadOnly] Copy invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// The well-known-folder overload of Copy behaves the same as the FolderId
                /// overload.
                /// </summary>
                public override ExchangeWebServicesAbstractions.ItemBase Copy(WellKnownFolderName destinationFolderName) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_225, "[ReadOnly] Copy invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// Cancelling would notify attendees; both CancelMeeting overloads log, return null
                /// and, in the overload that takes one, ignore the message text.
                /// </summary>
                public override CalendarActionResults CancelMeeting() {
                    Log.Info(UncategorizedLogEvents.Uncategorized_226, "[ReadOnly] CancelMeeting invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                public override CalendarActionResults CancelMeeting(string cancellationMessageText) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_227, "[ReadOnly] CancelMeeting invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// Forwarding would send mail, so it is logged and dropped without looking at the
                /// recipients.
                /// </summary>
                public override void Forward(MessageBody bodyPrefix, IEnumerable<EmailAddress> toRecipients) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_228, "[ReadOnly] Forward invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                public override void Forward(MessageBody bodyPrefix, params EmailAddress[] toRecipients) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_229, "[ReadOnly] Forward invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                /// <summary>
                /// Move returns null for either destination form because the appointment stays
                /// where it is.
                /// </summary>
                public override ExchangeWebServicesAbstractions.ItemBase Move(FolderId destinationFolderId) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_230, "[ReadOnly] Move invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                public override ExchangeWebServicesAbstractions.ItemBase Move(WellKnownFolderName destinationFolderName) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_231, "[ReadOnly] Move invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// Replies, with or without replyAll, are logged and dropped in the same way.
                /// </summary>
                public override void Reply(MessageBody bodyPrefix, bool replyAll) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_232, "[ReadOnly] Reply invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }

                /// <summary>
                /// Returns false, meaning no property was removed, because the base removal is
                /// never called.
                /// </summary>
                public override bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_233, "[ReadOnly] RemoveExtendedProperty invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return false;
                }

                /// <summary>
                /// Setting an extended property is blocked too, although in the EWS API this only
                /// changes the local item until a later Update or Save.
                /// </summary>
                public override void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_234, "[ReadOnly] SetExtendedProperty invoked: " + this.ToSummary(true));
                    if(ThrowOnWrites) throw new InvalidOperationException();
                }
            }


            /// <summary>
            /// Unlike the appointment wrapper, its log lines carry only the method name, not an
            /// item summary.
            /// </summary>
            private class ReadOnlyDeclineMeetingInvitationMessageWrapper : DeclineMeetingInvitationMessageWrapper {
                /// <summary>
                /// Copied from the service wrapper's flag when CreateWrapperFor builds this
                /// wrapper.
                /// </summary>
                internal bool ThrowOnWrites { get; set; }

                public ReadOnlyDeclineMeetingInvitationMessageWrapper(DeclineMeetingInvitationMessage message, AbstractExchangeServiceWrapper service) : base(message, service) { }

                /// <summary>
                /// Every Save overload returns null instead of CalendarActionResults and stores
                /// nothing, whatever folder is named.
                /// </summary>
                public override CalendarActionResults Save() {
                    Log.Info(UncategorizedLogEvents.Uncategorized_235, "[ReadOnly] Save invoked");
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                public override CalendarActionResults Save(FolderId destinationFolderId) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_236, "[ReadOnly] Save invoked");
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                public override CalendarActionResults Save(WellKnownFolderName destinationFolderName) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_237, "[ReadOnly] Save invoked");
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// Send would deliver the decline to the organizer; it is logged and skipped, or
                /// throws.
                /// </summary>
                public override CalendarActionResults Send() {
                    Log.Info(UncategorizedLogEvents.Uncategorized_238, "[ReadOnly] Send invoked");
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                /// <summary>
                /// SendAndSaveCopy neither sends nor saves; all three overloads share this rule and
                /// return null.
                /// </summary>
                public override CalendarActionResults SendAndSaveCopy() {
                    Log.Info(UncategorizedLogEvents.Uncategorized_239, "[ReadOnly] SendAndSaveCopy invoked");
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                public override CalendarActionResults SendAndSaveCopy(FolderId destinationFolderId) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_240, "[ReadOnly] SendAndSaveCopy invoked");
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }

                public override CalendarActionResults SendAndSaveCopy(WellKnownFolderName destinationFolderName) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_241, "[ReadOnly] SendAndSaveCopy invoked");
                    if(ThrowOnWrites) throw new InvalidOperationException();
                    return null!;
                }
            }





            #endregion
        }
}
