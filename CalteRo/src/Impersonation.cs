using System;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    /// <summary>
    /// Scope that switches the service to another mailbox and restores the previous one when
    /// disposed; use with using.
    /// </summary>
    public class Impersonation : IDisposable
    {
        private readonly ExchangeBaseService _service;
        private readonly ImpersonatedUserId _previousImpersonatedUser;
        private readonly string _previousAnchorMailboxHeader;

        public Impersonation(ExchangeBaseService service, ImpersonatedUserId impersonatedUserId)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (impersonatedUserId == null)
            {
                throw new ArgumentNullException("impersonatedUserId");
            }

            if (impersonatedUserId.Id == null)
            {
                throw new ArgumentNullException("impersonatedUserId.Id");
            }
            
            _service = service;
            // Previous values are captured before any change so Dispose can restore them.
            _previousImpersonatedUser = service.ImpersonatedUserId;
            _previousAnchorMailboxHeader = service.GetAnchorMailbox();

            service.ImpersonatedUserId = impersonatedUserId;
            if (impersonatedUserId.IdType == ConnectingIdType.SmtpAddress)
            {
                // The SMTP address of the mailbox that is being impersonated
                // must be specified in the X-AnchorMailbox header.
                // See http://msdn.microsoft.com/en-us/library/office/bb204095(v=exchg.80).aspx
                // This is also required when connecting with impersonated users
                // in which case it must be the SMTP address of the connected user.
                service.SetAnchorMailbox(impersonatedUserId.Id);
            }
        }

        public void Dispose()
        {
            // A null previous value is written back too, so a service that impersonated no one
            // before, or sent no anchor header, does so again.
            _service.ImpersonatedUserId = _previousImpersonatedUser;
            _service.SetAnchorMailbox(_previousAnchorMailboxHeader);
        }
    }
}
