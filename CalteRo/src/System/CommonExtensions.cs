/*
 * Shared helpers for flattening and searching exception chains, reading HTTP status codes,
 * reshaping sequences and printing text tables. Each method works alone and keeps no state between
 * calls. The sequence helpers built on yield (ToEnumerable, DistinctBy, Partition) do no work
 * until they are enumerated. ForEach, ToReadOnly and ToStringTable walk the whole source at once.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace System
{
    /// <summary>
    /// Tallerel's general-purpose extension methods. They are declared in namespace System so that
    /// every file sees them without a using.
    /// </summary>
    public static class CommonExtensions
    {
        /// <summary>
        /// The messages of the exception and all its inner exceptions (every branch of an
        /// AggregateException) on one line, outermost first.
        /// </summary>
        public static string ToAggregatedErrorMessage(this Exception exception)
        {
            // Messages are gathered depth-first and duplicates are removed before joining, so a
            // wrapper that repeats its inner message shows it only once.
            var messages = new List<string>();
            CollectMessages(exception, messages);
            return string.Join(" ---> ", messages.Distinct());
        }

        private static void CollectMessages(Exception exception, List<string> messages)
        {
            // An exception without an inner exception ends the recursion here.
            if (exception == null)
            {
                return;
            }

            // An AggregateException's own message is not added, only the messages of its branches,
            // in order.
            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    CollectMessages(inner, messages);
                }
                return;
            }

            messages.Add(exception.Message);
            CollectMessages(exception.InnerException, messages);
        }

        /// <summary>The exception itself or the first inner exception of type <typeparamref name="T"/>.</summary>
        public static T FindInnerException<T>(this Exception exception) where T : Exception
        {
            // Walks the InnerException chain, and also searches each branch of an
            // AggregateException recursively; the first match found depth-first wins.
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is T found)
                {
                    return found;
                }
                if (current is AggregateException aggregate)
                {
                    foreach (var inner in aggregate.InnerExceptions)
                    {
                        var match = inner.FindInnerException<T>();
                        if (match != null)
                        {
                            return match;
                        }
                    }
                }
            }
            // Null when nothing in the chain is a T, and also when the exception itself is null.
            return null;
        }

        /// <summary>
        /// Keeps the current stack trace of a caught exception, so that it survives when the
        /// exception is thrown again.
        /// </summary>
        public static void PreserveStackTrace(this Exception exception)
        {
            // Prefers the runtime's private method; when that is absent, the private remote stack
            // trace field is set to the current trace instead.
            var preserve = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);
            if (preserve != null)
            {
                preserve.Invoke(exception, null);
                return;
            }

            var remoteStackTrace = typeof(Exception).GetField("_remoteStackTraceString", BindingFlags.Instance | BindingFlags.NonPublic);
            remoteStackTrace?.SetValue(exception, exception.StackTrace + Environment.NewLine);
        }

        public static bool TryGetStatusCode(this WebException exception, out HttpStatusCode statusCode)
        {
            // False when the exception is null or its response is not an HTTP response; the status
            // code is then default, which is 0.
            if (exception?.Response is HttpWebResponse response)
            {
                statusCode = response.StatusCode;
                return true;
            }
            statusCode = default(HttpStatusCode);
            return false;
        }

        public static int IntValue(this Enum value)
        {
            // Convert.ToInt32 throws OverflowException for enum values outside the int range.
            return Convert.ToInt32(value);
        }

        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            // Lazy: a single-item sequence, which holds null when the item is null.
            yield return item;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Runs at once over the whole source, unlike the lazy LINQ operators.
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.DistinctBy(keySelector, EqualityComparer<TKey>.Default);
        }

        /// <summary>The first item for each key, in source order.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            // A null comparer makes the HashSet use the default comparer. Example: "ab", "ac", "b"
            // keyed by first letter gives "ab", "b".
            var seen = new HashSet<TKey>(comparer);
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }

        public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            // The removed value is discarded.
            return dictionary.TryRemove(key, out _);
        }

        /// <summary>A read-only copy, taken now.</summary>
        public static IEnumerable<T> ToReadOnly<T>(this IEnumerable<T> source)
        {
            // Copies the source now, so later changes to the source do not show.
            return source.ToList().AsReadOnly();
        }

        public static IEnumerable<T> ReverseIf<T>(this IEnumerable<T> source, bool reverse)
        {
            // Reverse buffers the whole source before yielding anything.
            return reverse ? source.Reverse() : source;
        }

        /// <summary>Consecutive batches of at most <paramref name="size"/> items.</summary>
        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> source, int size)
        {
            // Sizes below 1 would never fill a batch, so they are rejected.
            if (size < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            // A new list is made after each yield, so batches already handed out are not changed.
            // Example: 5 items with size 2 gives [1,2], [3,4], [5].
            var batch = new List<T>(size);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    batch = new List<T>(size);
                }
            }
            if (batch.Count > 0)
            {
                yield return batch;
            }
        }

        /// <summary>
        /// A text table: one column per header, one row per item, columns padded to their widest cell.
        /// </summary>
        public static string ToStringTable<T>(this IEnumerable<T> source, string[] headers, params Func<T, object>[] columns)
        {
            var rows = new List<string[]> { headers };
            // Null cells become empty strings. A row with fewer cells than headers gets blank
            // padding; cells beyond the header count are not printed.
            rows.AddRange(source.Select(item => columns.Select(column => Convert.ToString(column(item)) ?? string.Empty).ToArray()));

            // Width is the longest cell in each header's column. Example: headers "Id","Name" with
            // row "7","abc" gives widths 2 and 4.
            var widths = Enumerable.Range(0, headers.Length)
                .Select(i => rows.Max(row => i < row.Length ? row[i].Length : 0))
                .ToArray();
            // Each column adds two spaces of padding, so widths 2 and 4 give "|----|------|".
            var divider = "|" + string.Join("|", widths.Select(w => new string('-', w + 2))) + "|";

            var result = new StringBuilder();
            result.AppendLine(divider);
            for (int r = 0; r < rows.Count; r++)
            {
                var row = rows[r];
                result.Append('|');
                for (int i = 0; i < widths.Length; i++)
                {
                    result.Append(' ').Append((i < row.Length ? row[i] : string.Empty).PadRight(widths[i])).Append(" |");
                }
                result.AppendLine();
                // The divider after row 0 sets the header row apart.
                if (r == 0)
                {
                    result.AppendLine(divider);
                }
            }
            result.Append(divider);
            return result.ToString();
        }
    }
}
