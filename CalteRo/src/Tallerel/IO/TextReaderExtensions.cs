/*
 * Turns a TextReader into a lazy sequence of lines.
 */
using System.Collections.Generic;
using System.IO;

namespace Tallerel.IO
{
    public static class TextReaderExtensions
    {
        public static IEnumerable<string> ReadAllLines(this TextReader reader)
        {
            // Lines are read only as the sequence is enumerated; the reader is not disposed.
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }
    }
}
