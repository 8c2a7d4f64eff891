using System;
using System.Globalization;
using System.Text;

namespace Tallerel.Utils
{
    /// <summary>
    /// Hex text and byte-order helpers for binary ids.
    /// </summary>
    public static class ByteExtensions
    {
        /// <summary>Parses hex text (two digits per byte, either case).</summary>
        public static byte[] ConvertHexToBytes(this string hex)
        {
            if (hex == null)
            {
                throw new ArgumentNullException(nameof(hex));
            }
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("A hex string must have an even number of digits.");
            }

            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        /// <summary>Upper-case hex, two digits per byte.</summary>
        public static string ConvertBytesToHex(this byte[] bytes)
        {
            return bytes.ConvertBytesToHex(0, bytes.Length);
        }

        public static string ConvertBytesToHex(this byte[] bytes, int offset, int count)
        {
            var sb = new StringBuilder(count * 2);
            for (int i = offset; i < offset + count; i++)
            {
                sb.Append(bytes[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>The four bytes of the value, most significant first.</summary>
        public static byte[] GetBytesBigEndian(this int value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        /// <summary>The four bytes at <paramref name="offset"/> read as a little-endian integer.</summary>
        public static int GetLittleEndianIntegerFromByteArray(this byte[] bytes, int offset)
        {
            return bytes[offset] | (bytes[offset + 1] << 8) | (bytes[offset + 2] << 16) | (bytes[offset + 3] << 24);
        }

        public static byte[] Slice(this byte[] bytes, int start, int length)
        {
            var result = new byte[length];
            Array.Copy(bytes, start, result, 0, length);
            return result;
        }
    }
}
