// The libraries' public calls that the service never makes, against the stand-in Exchange store in <store folder>
// (people and federation against the Exchange HTTP stand-in over it, whose EWS url is
// http://127.0.0.1:<port>/EWS/Exchange.asmx). Run from the repository root after a build:
//   csharp -s examples/calendar.csx <job> <store folder> <arguments...>
// Jobs:
//   room <room address> [<setting>=<value> ...]       the room's calendar settings and delegates; settings given
//                                                     (BookInPolicy=a@x,b@y for addresses) are saved first
//   location <mailbox> <item id> [<name>=<address> ...]  the appointment's locations; locations given are written first
//   freebusy <address> <start UTC> <end UTC> [<minutes a block>]  calendar events and the free/busy string
//   invitation <attendee> <item id>                   the organizer's appointment for an invitation, and the invitation
//   health                                            the EWS health monitor's status
//   people <EWS url> <user address>                   find people (the offline address book's)
//   federation <EWS url> <domain>                     the federated domains, or the Autodiscover error code
//   parse <GetItem reply file>                        a GetItem SOAP reply parsed into an appointment
var bin = "ExchangeBookingSyncService/bin/Debug/net48/";
LoadAssembly(System.IO.Path.GetFullPath(bin + "Microsoft.Exchange.WebServices.dll"));
LoadAssembly(System.IO.Path.GetFullPath(bin + "ExchangeWebServicesAbstractions.dll"));
LoadAssembly(System.IO.Path.GetFullPath(bin + "CalteRo.dll"));
using System.Globalization;
using CalteRo;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

static class Jobs
{
	public static ExchangeBaseService Service(string mailbox)
	{
		var service = new EnhancedExchangeServiceWrapper(new ExchangeService(ExchangeVersion.Exchange2013_SP1, TimeZoneInfo.Utc)) { Url = new Uri("https://mail.example.com/EWS/Exchange.asmx") };
		if (mailbox != null) service.Impersonate(mailbox);
		return service;
	}

	public static DateTime Utc(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

	public static void Room(string[] args)
	{
		var service = Service(null);
		var configuration = RoomCalendarConfiguration.Bind(service, args[0]);
		if (args.Length > 1)
		{
			foreach (var setting in args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)))
			{
				var value = typeof(RoomCalendarConfiguration).GetProperty(setting[0]).GetValue(configuration);
				var valueProperty = value.GetType().GetProperty("Value");
				var type = valueProperty.PropertyType;
				valueProperty.SetValue(value, type == typeof(string[]) ? setting[1].Split(',') : type.IsEnum ? Enum.Parse(type, setting[1]) : Convert.ChangeType(setting[1], type, CultureInfo.InvariantCulture));
			}
			configuration.Update(service);
			configuration = RoomCalendarConfiguration.Bind(service, args[0]);
		}
		foreach (var property in typeof(RoomCalendarConfiguration).GetProperties().Where(p => typeof(CalendarConfigurationValueBase).IsAssignableFrom(p.PropertyType)))
		{
			var value = (CalendarConfigurationValueBase)property.GetValue(configuration);
			Console.WriteLine(property.Name + " = " + value + (value.IsValueSpecified ? string.Empty : " (default)"));
		}
	}

	public static void Location(string[] args)
	{
		var service = Service(args[0]);
		var appointment = AppointmentBase.Bind(service, new ItemId(args[1]), AppointmentProperties.ExtendedProperties);
		if (args.Length > 2)
		{
			var field = new AppointmentLocationField();
			field.Locations.AddRange(args.Skip(2).Select(a => a.Split(new[] { '=' }, 2)).Select(l => new AppointmentLocationDetails { DisplayName = l[0], EmailAddress = l.Length > 1 ? l[1] : null }));
			field.Update(appointment);
			appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
			appointment = AppointmentBase.Bind(service, new ItemId(args[1]), AppointmentProperties.ExtendedProperties);
		}
		foreach (var location in AppointmentLocationField.Get(appointment).Locations)
			Console.WriteLine(location.DisplayName + (location.EmailAddress == null ? string.Empty : " <" + location.EmailAddress + ">"));
	}

	public static void FreeBusy(string[] args)
	{
		var period = DateTimeRangeWithZone.FromUtc(Utc(args[1]), Utc(args[2]), TimeZoneInfo.Utc);
		var results = Service(null).GetUserAvailability(new[] { new AttendeeInfo(args[0]) }, new TimeWindow(period.StartUtc, period.EndUtc), AvailabilityData.FreeBusy);
		var availability = results.AttendeesAvailability[0];
		if (availability.ErrorCode != ServiceError.NoError) Console.WriteLine(availability.ErrorCode + ": " + availability.ErrorMessage);
		foreach (var calendarEvent in availability.CalendarEvents)
			Console.WriteLine(calendarEvent.StartTime.ToString("u") + " - " + calendarEvent.EndTime.ToString("u") + " " + calendarEvent.FreeBusyStatus);
		Console.WriteLine(availability.AsFreeBusyDescriptor(period, args.Length > 3 ? int.Parse(args[3]) : 15).FreeBusyString);
	}

	public static void Invitation(string[] args)
	{
		var appointment = AppointmentBase.Bind(Service(args[0]), new ItemId(args[1]), AppointmentProperties.ExtendedProperties);
		var resolution = new AppointmentResolver().ResolveInvitation(appointment);
		foreach (var result in new[] { resolution.OrganizerAppointment, resolution.InviteeAppointment })
		{
			var descriptor = result.Succeeded ? result.Result : null;
			Console.WriteLine(result.AppointmentOwnerEmailAddress + ": " + (descriptor == null ? (result.NotFound ? "not found" : result.Error.Message)
				: descriptor + (descriptor.IsMeetingInvitation ? " invitation, " : " ") + string.Join(", ", descriptor.Participants.Select(p => p.SmtpAddress + " " + p.ResponseType))));
		}
	}

	public static void Health(string[] args)
	{
		using (var monitor = new EwsHealthMonitor(() => Service(null)))
		{
			monitor.Recheck();
			Console.WriteLine(monitor.Status);
		}
	}

	public static void People(string[] args)
	{
		var service = new EnhancedExchangeServiceWrapper(new ExchangeService(ExchangeVersion.Exchange2013_SP1)) { Url = new Uri(args[0]), Credentials = new WebCredentials(args[1], "secret") };
		foreach (var persona in service.FindAllPeople())
			Console.WriteLine(persona.PersonaType + " " + persona.PersonaId);
	}

	public static void Federation(string[] args)
	{
		var autodiscover = new AutodiscoverServiceWrapper(new AutodiscoverService { Url = AutodiscoverServiceLocator.GetAssumedAutodiscoverServiceUriFromEwsUri(new Uri(args[0])) });
		try
		{
			Console.WriteLine(string.Join(Environment.NewLine, autodiscover.GetFederationInformation(args[1])));
		}
		catch (AutodiscoverResponseException e)
		{
			Console.WriteLine(e.ErrorCode);
		}
	}

	public static void Parse(string[] args)
	{
		var appointment = EwsResponseParser.ParseGetItemResponse<AppointmentBase>(System.IO.File.ReadAllText(args[0]));
		Console.WriteLine(appointment.Id + ": " + appointment.Subject + ", " + appointment.Start.ToString("u") + " - " + appointment.End.ToString("u") + ", " + appointment.Location);
		Console.WriteLine("organizer " + appointment.Organizer + "; attendees " + string.Join(", ", appointment.RequiredAttendees.Select(a => a + " (" + a.ResponseType + ")")));
	}
}

var jobs = new Dictionary<string, Action<string[]>>
{
	["room"] = Jobs.Room,
	["location"] = Jobs.Location,
	["freebusy"] = Jobs.FreeBusy,
	["invitation"] = Jobs.Invitation,
	["health"] = Jobs.Health,
	["people"] = Jobs.People,
	["federation"] = Jobs.Federation,
	["parse"] = Jobs.Parse,
};
Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", System.IO.Path.GetFullPath(Args[1]));
jobs[Args[0]](Args.Skip(2).ToArray());
