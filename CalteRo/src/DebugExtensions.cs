/*
 * Renders the loaded properties of an EWS service object as debugging text, one tab-indented "name
 * = value" line per property, sorted by the property's string form. FormatPropertyValue picks the
 * text for each value and recurses into collections, and PrintDebug writes the result to the
 * console.
 */
using System;
using System.Linq;
using System.Text;
using ExchangeWebServicesAbstractions;

namespace CalteRo
{
    public static class DebugExtensions
    {
        public static void PrintDebug(this ServiceObjectBase item)
        {
            Console.WriteLine(DumpObject(item));
        }

        public static string DumpObject(this ServiceObjectBase item)
        {
            var builder = new StringBuilder();
            object value = null;
            // A property whose value TryGetProperty cannot return is left out.
            foreach (var property in item.GetLoadedPropertyDefinitions().OrderBy(x => x.ToString()))
            {
                if (item.TryGetProperty(property, out value))
                {
                    var printValue = FormatPropertyValue(value);
                    builder.AppendLine("\t" + property + " = " + printValue);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Strings and byte arrays are checked before IEnumerable because both are enumerable;
        /// bytes 1 and 255 print as [1,255].
        /// </summary>
        private static string FormatPropertyValue(object value)
        {
            if (value == null)
            {
                return "<NULL>";    
            } 
            else if (value is string)
            {
                return "\"" + value + "\"";
            }
            else if (value is byte[])
            {
                return "[" + string.Join(",", ((byte[])value).Select(x => (int)x)) + "]";
            }
            else if (value is System.Collections.IEnumerable)
            {
                return "[" + string.Join(",", ((System.Collections.IEnumerable) value).Cast<object>().Select(x => FormatPropertyValue(x))) + "]";
            }
            else
            {
                return Convert.ToString(value);
            }
        }
    }

}
