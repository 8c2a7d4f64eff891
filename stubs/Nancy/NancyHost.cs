// Stand-in for Nancy.Hosting.Self: NancyHost serves every NancyModule's routes over HttpListener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Nancy.Responses.Negotiation;
using Newtonsoft.Json;

namespace Nancy.Hosting.Self
{
    public class HostConfiguration
    {
        public Action<Exception> UnhandledExceptionCallback { get; set; } = _ => { };

        public UrlReservations UrlReservations { get; set; } = new UrlReservations();
    }

    /// <summary>
    /// Kept only: HttpListener needs no URL reservation under Mono.
    /// </summary>
    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
    }

    public class NancyHost : IDisposable
    {
        private readonly HostConfiguration _configuration;
        private readonly Uri[] _baseUris;
        private readonly HttpListener _listener = new HttpListener();
        private Dictionary<string, Type> _routes;

        public NancyHost(HostConfiguration configuration, params Uri[] baseUris)
        {
            _configuration = configuration;
            _baseUris = baseUris;
        }

        /// <summary>
        /// Finds the modules as Nancy does (every non-abstract NancyModule in the loaded assemblies)
        /// and starts listening on the base URIs.
        /// </summary>
        public void Start()
        {
            _routes = FindRoutes();
            foreach (var baseUri in _baseUris)
            {
                var prefix = baseUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/";
                _listener.Prefixes.Add(prefix);
                // Mono's listener answers only the host names of its prefixes.
                if (baseUri.IsLoopback && baseUri.Host == "localhost")
                {
                    _listener.Prefixes.Add(prefix.Replace("//localhost", "//127.0.0.1"));
                }
            }

            try
            {
                _listener.Start();
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                // HTTP.sys reports a port in use as error 32 (ERROR_SHARING_VIOLATION); Mono's
                // listener throws a SocketException instead.
                throw new HttpListenerException(32, ex.Message);
            }

            new Thread(Listen) { IsBackground = true, Name = "NancyHost" }.Start();
        }

        public void Dispose()
        {
            // Mono's Close alone leaves IsListening set, which ends Listen's loop; Stop clears it.
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Response response;
            try
            {
                response = Process(context.Request);
            }
            catch (Exception ex)
            {
                _configuration.UnhandledExceptionCallback?.Invoke(ex);
                response = new Response { StatusCode = HttpStatusCode.InternalServerError };
            }

            try
            {
                context.Response.StatusCode = (int)response.StatusCode;
                if (response.ContentType != null)
                {
                    context.Response.ContentType = response.ContentType;
                }
                response.Contents(context.Response.OutputStream);
                context.Response.Close();
            }
            catch (ObjectDisposedException)
            {
                // Mono's listener has already answered the request itself (e.g. 411 for a POST
                // without Content-Length).
            }
            catch (Exception ex)
            {
                _configuration.UnhandledExceptionCallback?.Invoke(ex);
                context.Response.Abort();
            }
        }

        private Response Process(HttpListenerRequest request)
        {
            var key = NancyModule.RouteKey(request.HttpMethod, RelativePath(request.Url));
            if (!_routes.TryGetValue(key, out var moduleType))
            {
                return new Response { StatusCode = HttpStatusCode.NotFound };
            }

            // Nancy builds a new module for every request.
            var module = (NancyModule)Activator.CreateInstance(moduleType);
            var query = request.QueryString.AllKeys.Where(k => k != null)
                .ToDictionary(k => k, k => request.QueryString[k], StringComparer.OrdinalIgnoreCase);
            module.Request = new Request(new DynamicDictionary(query));

            // The route argument is always an empty dictionary: a route matches only by its exact
            // path in the key lookup above, whereas Nancy captures segments such as {id} into this
            // argument.
            var result = module.Routes[key](new DynamicDictionary(new Dictionary<string, string>()));
            switch (result)
            {
                case Response response:
                    return response;
                case HttpStatusCode statusCode:
                    return new Response { StatusCode = statusCode };
                case string text:
                    return Text(text, "text/html");
                case Negotiator negotiator:
                    return Negotiate(negotiator, request.AcceptTypes);
                default:
                    return Negotiate(new Negotiator().WithModel(result), request.AcceptTypes);
            }
        }

        /// <summary>
        /// JSON (the application/json media-range model, else the model) when the first of
        /// application/json and text/html in the Accept header is JSON or no view is named;
        /// otherwise the view rendered with the model.
        /// </summary>
        private static Response Negotiate(Negotiator negotiator, string[] acceptTypes)
        {
            // Quality values and wildcards are ignored: of application/json and text/html,
            // whichever is listed first wins by position, whereas Nancy orders the Accept header
            // by q weight.
            var preferred = (acceptTypes ?? new string[0])
                .Select(a => a.Split(';')[0].Trim().ToLowerInvariant())
                .FirstOrDefault(a => a == "application/json" || a == "text/html");

            if (negotiator.ViewName == null || preferred == "application/json")
            {
                var model = negotiator.MediaRangeModels.TryGetValue("application/json", out var jsonModel) ? jsonModel : negotiator.Model;
                return Text(JsonConvert.SerializeObject(model), "application/json");
            }

            return Text(ViewRenderer.Render(negotiator.ViewName, negotiator.Model), "text/html");
        }

        private static Response Text(string text, string contentType)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return new Response { ContentType = contentType + "; charset=utf-8", Contents = output => output.Write(bytes, 0, bytes.Length) };
        }

        private string RelativePath(Uri url)
        {
            var path = url.AbsolutePath;
            foreach (var baseUri in _baseUris)
            {
                var basePath = baseUri.AbsolutePath.TrimEnd('/');
                if (basePath.Length > 0 && path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    return path.Substring(basePath.Length);
                }
            }

            return path;
        }

        private static Dictionary<string, Type> FindRoutes()
        {
            var routes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var type in GetTypes(assembly))
                {
                    // Modules without a public parameterless constructor are skipped here, whereas
                    // Nancy builds modules through its container and can inject constructor
                    // arguments.
                    if (type.IsSubclassOf(typeof(NancyModule)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        foreach (var key in ((NancyModule)Activator.CreateInstance(type)).Routes.Keys)
                        {
                            routes[key] = type;
                        }
                    }
                }
            }

            return routes;
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
