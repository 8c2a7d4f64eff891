/*
 * Decodes Base64 text without throwing: null or malformed input gives false and a null array,
 * otherwise true with the decoded bytes.
 */
using System;

namespace Tallerel.Utils
{
    public static class ByteUtils
    {
        public static bool TryConvertFromBase64String(string value, out byte[] bytes)
        {
            bytes = null;
            if (value == null)
            {
                return false;
            }

            try
            {
                bytes = Convert.FromBase64String(value);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
