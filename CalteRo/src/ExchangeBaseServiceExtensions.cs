/*
 * Extension methods on an EWS service for checking connectivity, naming the account in use,
 * switching impersonation and searching calendars. TestConnectivity and the SMTP Impersonate
 * overload hand control to Impersonation, whose disposal restores the previous impersonated user
 * and anchor mailbox. ExpandRecurrence lists a finished series by searching the impersonated
 * user's calendar over the series' span through FindAppointments. FindAppointments splits long
 * date ranges into blocks, queries each block and merges the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Security;
using Tallerel.Utils;

namespace CalteRo
{
    public static class ExchangeBaseServiceExtensions
    {
        private const string UnimportantEmailAddress = "foo@foo.org";

        /// <summary>
        /// A fixed entry id that TestConnectivity converts to hex form to make a round trip to the
        /// server.
        /// </summary>
        private static readonly AlternateId UnimportantEntryId = new AlternateId(IdFormat.EntryId,
                                                                                  "AAAAAOBq8wR3wetIjvsCpK+kyIAHANGSN8py+TZLuIIoyRzVNR4AAAAAAQ0AANGSN8py+TZLuIIoyRzVNR4AADJybwwAAA==",
                                                                                  UnimportantEmailAddress);

        /// <summary>
        /// Checks that the server answers by converting a fixed id. With OAuth credentials the call
        /// runs while impersonating a fixed address, and an ErrorImpersonateUserDenied response is
        /// swallowed, so the check passes. Any other ServiceResponseException, or that error
        /// without OAuth, is rethrown. Without OAuth an empty Disposable fills the using scope.
        /// </summary>
        public static void TestConnectivity(this ExchangeBaseService service)
        {
            var hasOAuthCredentials = service.Credentials is OAuthCredentials;
            using (var scope = hasOAuthCredentials ? (IDisposable)service.Impersonate(UnimportantEmailAddress) : new Disposable(() => {}))
            {
                try
                {
                    service.ConvertId(UnimportantEntryId, IdFormat.HexEntryId);
                }
                catch (ServiceResponseException ex)
                {
                    if (ex.ErrorCode != ServiceError.ErrorImpersonateUserDenied || !hasOAuthCredentials)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Names the account behind the credentials: the user name of a NetworkCredential inside
        /// web credentials, or else the appid claim of the OAuth token. The token is read from the
        /// credentials' non-public "token" field by reflection, and the second space-separated part
        /// of its text is parsed as a JSON web token, so "Bearer x" yields x. Other credential
        /// types give null.
        /// </summary>
        public static string GetServiceIdentifier(this ExchangeBaseService service)
        {
            var webCredentials = service.Credentials as WebCredentials;
            if (webCredentials != null)
            {
                var credentials = webCredentials.Credentials as NetworkCredential;
                if (credentials != null)
                {
                    return credentials.UserName;
                }
            }

            if (service.Credentials is OAuthCredentials)
            {
                var oAuthCredentials = service.Credentials as OAuthCredentials;
                var tokenField = oAuthCredentials.GetType().GetField("token", BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic);
                JsonWebToken jwt;
                JsonWebToken.TryParse(tokenField.GetValue(oAuthCredentials).ToString().Split(' ')[1], out jwt);
                return (string)jwt.Payload["appid"];
            }

            return null;
        }

        public static Impersonation Impersonate(this ExchangeBaseService service, ImpersonatedUserId impersonatedUserId)
        {
            if (impersonatedUserId == null)
            {
                throw new ArgumentNullException("impersonatedUserId");
            }

            return new Impersonation(service, impersonatedUserId);
        }

        /// <summary>
        /// Accepts only strings that EmailValidator treats as e-mail addresses and impersonates
        /// them by SMTP address, which also makes Impersonation set the anchor mailbox.
        /// </summary>
        public static Impersonation Impersonate(this ExchangeBaseService service, String smtpAddress)
        {
            if (smtpAddress == null)
            {
                throw new ArgumentNullException("smtpAddress");
            }

            if (!EmailValidator.Default.IsValidEmail(smtpAddress))
            {
                throw new ArgumentException("Expected to be an SMTP address: " + smtpAddress, "smtpAddress");
            }

            return service.Impersonate(new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress));
        }

        /// <summary>
        /// A null routing type is taken as SMTP, and the address is in every case passed on to the
        /// string overload, which validates it again.
        /// </summary>
        public static Impersonation Impersonate(this ExchangeBaseService service, EmailAddress impersonationAddress)
        {
            if (impersonationAddress == null)
            {
                throw new ArgumentNullException("impersonationAddress");
            }

            var address = impersonationAddress.Address;
            var routingType = impersonationAddress.RoutingType ?? "SMTP";

            if (routingType != "SMTP" && !EmailValidator.Default.IsValidEmail(address))
            {
                throw new ArgumentException("Expected address to be an SMTP address: " + impersonationAddress.Address);
            }

            return service.Impersonate(address);
        }

        /// <summary>
        /// Lists the instances of a finite series as found in the impersonated user's calendar. The
        /// master is rebound with recurring properties, the calendar is searched from the first
        /// occurrence's start to the last occurrence's end, and only results with the given
        /// appointment's cleaned global object id are kept. A Single appointment returns just
        /// itself, any other non-master type throws, and so does a series without an end. An
        /// impersonated user must be set, because its id picks the calendar folder.
        /// </summary>
        public static IEnumerable<AppointmentBase> ExpandRecurrence(this ExchangeBaseService service, AppointmentBase appointment)
        {
            if (appointment == null)
            {
                throw new ArgumentNullException("appointment");
            }

            if (!appointment.IsRecurrence())
            {
                throw new ArgumentException("Appointment is not recurring.", "appointment");
            }
            else if (appointment.AppointmentType == AppointmentType.Single)
            {
                return appointment.ToEnumerable();
            }

            if (appointment.AppointmentType != AppointmentType.RecurringMaster)
            {
                throw new ArgumentException("Appointment is not a recurring master.", "appointment");
            }

            var recurrenceMaster = AppointmentBinder.Bind(service, appointment, AppointmentProperties.RecurringProperties);
            if (!recurrenceMaster.Recurrence.HasEnd)
            {
                throw new InvalidOperationException("Cannot expand an infinite recurrence.");
            }

            var folderId = new FolderId(WellKnownFolderName.Calendar, service.ImpersonatedUserId.Id);
            var range = new CalendarView(recurrenceMaster.FirstOccurrence.Start, recurrenceMaster.LastOccurrence.End)
                        {
                            PropertySet = AppointmentProperties.DefaultProperties
                        };

            return service.FindAppointments(folderId, range.StartDate, range.EndDate, range.PropertySet)
                          .Where(appt => appt.GetCleanGlobalObjectId() == appointment.GetCleanGlobalObjectId());
        }

        /// <summary>
        /// Short form that asks for the first-class properties.
        /// </summary>
        public static IEnumerable<AppointmentBase> FindAppointments(this ExchangeBaseService service, FolderId folderId, DateTime start, DateTime end)
        {
            return service.FindAppointments(folderId, start, end, new PropertySet(BasePropertySet.FirstClassProperties));
        }

        public static IEnumerable<AppointmentBase> FindAppointments(this ExchangeBaseService service, FolderId folderId, DateTime start, DateTime end, PropertySet propertySet)
        {
            // Doing one single call to Exchange does unfortunately does not expand recurrence master appointments.
            // As a workaround we split up the query in blocks of 728 days.
            // This is reported to fix problem with expansion of recurrence master appointments:
            // http://social.msdn.microsoft.com/Forums/en-US/ewsdevelopment/thread/9cdc8a1f-9e60-4aed-a647-3114410ea45e
            var periods = new DateTimeRange(start, end).Split(spanInDays: 2 * 364);
            var appointments = new List<AppointmentBase>();
            foreach (var subPeriod in periods)
            {
                // MergedProperties will fail if there are no properties, so initially always Start and End
                var subPropertySet = new PropertySet(propertySet.BasePropertySet)
                                     {
                                         AppointmentSchema.Start, AppointmentSchema.End
                                     };
                if (propertySet.Any())
                {
                    subPropertySet.AddRange(propertySet);
                }

                var view = new CalendarView(subPeriod.Start, subPeriod.End)
                           {
                               PropertySet = subPropertySet
                           };

                var items = service.FindAppointments(folderId, view);
                // An appointment ending exactly at a block's start only touches that block, so it
                // is dropped here and left to the block before.
                appointments.AddRange(items.Where(appt => appt.End != subPeriod.Start)); // Some appointments can be both before or after each other.
            }

            // An appointment that spans a block boundary comes back from both blocks, so keeping
            // one item per UniqueId removes the copy.
            return appointments.DistinctBy(a => a.Id.UniqueId);
        }
    }
}
