// Stand-in for Nancy's Super Simple View Engine, reduced to the syntax the shipped views use:
// @Model.A.B, @Each.A.B ... @EndEach (not nested) with @Current.A.B inside. Values are
// HTML-encoded; a null or missing member renders as nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Nancy
{
    internal static class ViewRenderer
    {
        private static readonly Regex Token = new Regex(@"@Each((?:\.\w+)*)(.*?)@EndEach|@(Model|Current)((?:\.\w+)*)", RegexOptions.Singleline);
        private static readonly Regex Value = new Regex(@"@(Model|Current)((?:\.\w+)*)");

        /// <summary>
        /// Renders Views/&lt;viewName&gt;.sshtml from the application's base directory.
        /// </summary>
        public static string Render(string viewName, object model)
        {
            var template = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views", viewName + ".sshtml"));

            return Token.Replace(template, match =>
            {
                if (!match.Value.StartsWith("@Each", StringComparison.Ordinal))
                {
                    return Format(Evaluate(match.Groups[3].Value == "Model" ? model : null, match.Groups[4].Value));
                }

                var result = new StringBuilder();
                if (Evaluate(model, match.Groups[1].Value) is IEnumerable items)
                {
                    foreach (var item in items)
                    {
                        result.Append(Value.Replace(match.Groups[2].Value, m => Format(Evaluate(m.Groups[1].Value == "Model" ? model : item, m.Groups[2].Value))));
                    }
                }

                return result.ToString();
            });
        }

        private static string Format(object value)
        {
            // Every value is HTML-encoded, whereas the Super Simple View Engine writes @Model
            // values raw and encodes only the @!Model form.
            return WebUtility.HtmlEncode(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static object Evaluate(object target, string path)
        {
            foreach (var name in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (target == null)
                {
                    return null;
                }

                if (target is IDictionary<string, object> dictionary)
                {
                    dictionary.TryGetValue(name, out target);
                    continue;
                }

                var type = target.GetType();
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                var field = property == null ? type.GetField(name, BindingFlags.Public | BindingFlags.Instance) : null;
                // A missing member gives null and renders as an empty string, where the Super
                // Simple View Engine writes [ERR!] in its place.
                target = property != null ? property.GetValue(target) : field?.GetValue(target);
            }

            return target;
        }
    }
}
