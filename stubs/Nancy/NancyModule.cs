// Stand-in for Nancy's NancyModule: a base path and the GET/POST routes declared in the constructor.
using System;
using System.Collections.Generic;
using Nancy.Responses.Negotiation;

namespace Nancy
{
    public abstract class NancyModule
    {
        internal readonly Dictionary<string, Func<dynamic, object>> Routes =
            new Dictionary<string, Func<dynamic, object>>(StringComparer.OrdinalIgnoreCase);

        protected NancyModule(string modulePath)
        {
            ModulePath = modulePath;
        }

        public string ModulePath { get; }

        public Request Request { get; internal set; }

        /// <summary>
        /// A fresh negotiator for the current request.
        /// </summary>
        public Negotiator Negotiate => new Negotiator();

        public void Get(string path, Func<dynamic, object> action)
        {
            Routes[RouteKey("GET", ModulePath, path)] = action;
        }

        public void Post(string path, Func<dynamic, object> action)
        {
            Routes[RouteKey("POST", ModulePath, path)] = action;
        }

        /// <summary>
        /// "GET /users/all": the base path and route joined, without a trailing slash.
        /// </summary>
        internal static string RouteKey(string method, params string[] segments)
        {
            var path = string.Join("/", Array.ConvertAll(segments, s => s.Trim('/'))).Trim('/');
            return method + " /" + path.Replace("//", "/");
        }
    }

    public class Request
    {
        internal Request(DynamicDictionary query)
        {
            Query = query;
        }

        /// <summary>
        /// The query string; a missing name reads as null.
        /// </summary>
        public dynamic Query { get; }
    }

    public sealed class DynamicDictionary
    {
        private readonly IDictionary<string, string> _values;

        internal DynamicDictionary(IDictionary<string, string> values)
        {
            _values = values;
        }

        public string this[string name] => _values.TryGetValue(name, out var value) ? value : null;
    }

    public enum HttpStatusCode
    {
        OK = 200,
        NoContent = 204,
        NotFound = 404,
        InternalServerError = 500
    }
}
