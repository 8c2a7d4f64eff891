// Stand-in for the Exchange server's raw HTTP side: the command line and the HTTP listener on 127.0.0.1.
// Routes POST /EWS/Exchange.asmx, GET /OAB/OAB.xml and POST /Autodiscover/Autodiscover.svc to the replies;
// a request it cannot answer gets a SOAP fault (HTTP 500).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace ExchangeHttpStandIn
{
    internal static class Program
    {
        private const string Usage =
            "Stand-in for the Exchange server's HTTP side (EWS FindPeople, OAB.xml, Autodiscover GetFederationInformation)\n" +
            "over a stand-in Exchange store folder (one folder per mailbox, named by its SMTP address).\n" +
            "  ExchangeHttp.exe <storeFolder> <port>   (EWS at http://127.0.0.1:<port>/EWS/Exchange.asmx)";

        private static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var replies = new Replies(new Store(args[0]));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Exchange HTTP stand-in listening on http://127.0.0.1:{port}/EWS/Exchange.asmx, store {Path.GetFullPath(args[0])}");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context, replies));
            }
        }

        private static void Serve(HttpListenerContext context, Replies replies)
        {
            var request = context.Request;
            try
            {
                switch (request.HttpMethod + " " + request.Url.AbsolutePath.ToLowerInvariant())
                {
                    case "GET /oab/oab.xml":
                        Reply(context, 200, replies.OfflineAddressBook());
                        break;
                    case "POST /ews/exchange.asmx":
                        Reply(context, 200, replies.Ews(XDocument.Load(request.InputStream)));
                        break;
                    case "POST /autodiscover/autodiscover.svc":
                        Reply(context, 200, replies.Autodiscover(XDocument.Load(request.InputStream)));
                        break;
                    default:
                        Reply(context, 404, Replies.Fault("s:Client", $"Not found: {request.HttpMethod} {request.Url.AbsolutePath}"));
                        break;
                }
            }
            catch (Exception e)
            {
                Reply(context, 500, Replies.Fault(e is NotSupportedException || e is XmlException ? "s:Client" : "s:Server", e.Message));
            }
        }

        private static void Reply(HttpListenerContext context, int status, XDocument document)
        {
            var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + document);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
