/*
 * Keeps a process-wide, case-insensitive record of SMTP addresses found to have no mailbox, so
 * callers can check an address before using its calendar again. This class only adds entries and
 * never removes them, and every read or write of the set happens under a lock on the set itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;

namespace CalteRo
{
    public static class ExchangeContext
    {
        public static void AddCalendarAsNonExisting(EmailAddress address) {
            if(address == null) throw new ArgumentNullException(nameof(address));
            if(address.Address != null) AddCalendarAsNonExisting(address.Address);
        }
        public static void AddCalendarAsNonExisting(string smtpAddress) {
            if(smtpAddress == null) throw new ArgumentNullException(nameof(smtpAddress));
            // HashSet.Add returns false for an address already present in any letter case, so the
            // info event is logged only the first time an address is recorded.
            lock(NonExistingMailboxAddresses) {
                if(NonExistingMailboxAddresses.Add(smtpAddress))
                    Log.Info(EwsLogEvents.NonExistantMailbox, "Detected non-existing mailbox.", new{Mailbox=smtpAddress});
            }                
        }

        public static bool IsCalendarNonExisting(EmailAddress address) {
            if(address == null) throw new ArgumentNullException(nameof(address));
            if(address.Address == null) return false;
            return IsCalendarNonExisting(address.Address);
        }
        public static bool IsCalendarNonExisting(string smtpAddress) {
            if(smtpAddress == null) throw new ArgumentNullException(nameof(smtpAddress));
            lock(NonExistingMailboxAddresses)
                return NonExistingMailboxAddresses.Contains(smtpAddress);
        }



        private static readonly HashSet<string> NonExistingMailboxAddresses=new(StringComparer.OrdinalIgnoreCase);
    }
    


}
