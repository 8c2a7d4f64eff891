// The libraries' own calls that the service never makes, run against the stand-ins. Run from the repository
// root after a build, with the stand-in Exchange store folder first (it sets EWS_STANDIN_STORE) and a job:
//   csharp -s examples/calendar.csx <store> people <EWS url> <user address>     find people (offline address book)
//   csharp -s examples/calendar.csx <store> federation <EWS url> <domain>       federation domains
//   csharp -s examples/calendar.csx <store> parse <GetItem reply file>          parse a GetItem SOAP reply
// people and federation go to the Exchange HTTP stand-in, whose EWS url is http://127.0.0.1:<port>/EWS/Exchange.asmx.
var bin = "001_ExchangeBookingSyncService/bin/Debug/net48/";
LoadAssembly(System.IO.Path.GetFullPath(bin + "Microsoft.Exchange.WebServices.dll"));
LoadAssembly(System.IO.Path.GetFullPath(bin + "ExchangeWebServicesAbstractions.dll"));
LoadAssembly(System.IO.Path.GetFullPath(bin + "CalteRo.dll"));
using System.IO;
using CalteRo;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", Path.GetFullPath(Args[0]));
switch (Args[1]) {
case "people":
	var service = new EnhancedExchangeServiceWrapper(new ExchangeService(ExchangeVersion.Exchange2013_SP1)) { Url = new Uri(Args[2]), Credentials = new WebCredentials(Args[3], "secret") };
	foreach (var persona in service.FindAllPeople())
		Console.WriteLine(persona.PersonaType + " " + persona.PersonaId);
	break;
case "federation":
	var autodiscover = new AutodiscoverServiceWrapper(new AutodiscoverService { Url = AutodiscoverServiceLocator.GetAssumedAutodiscoverServiceUriFromEwsUri(new Uri(Args[2])) });
	try {
		Console.WriteLine(string.Join(Environment.NewLine, autodiscover.GetFederationInformation(Args[3])));
	} catch (AutodiscoverResponseException e) {
		Console.WriteLine(e.ErrorCode);
	}
	break;
case "parse":
	var appointment = EwsResponseParser.ParseGetItemResponse<AppointmentBase>(File.ReadAllText(Args[2]));
	Console.WriteLine(appointment.Id + ": " + appointment.Subject + ", " + appointment.Start.ToString("u") + " - " + appointment.End.ToString("u") + ", " + appointment.Location);
	Console.WriteLine("organizer " + appointment.Organizer + "; attendees " + string.Join(", ", appointment.RequiredAttendees.Select(a => a + " (" + a.ResponseType + ")")));
	break;
}
