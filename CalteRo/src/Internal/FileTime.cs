using System;
using Tallerel.Utils;

namespace CalteRo.Internal
{
    /// <summary>
    /// Implements a <see cref="DateTime" /> representation of Windows <i>FILETIME</i> structure, useful in calculation of a unique GlobalObjectId value.
    /// </summary>
    internal class FileTime
    {
        /// <summary>
        /// Gets the <see cref="DateTime" /> value.
        /// </summary>
        /// <value>
        /// The <see cref="DateTime" /> part of the <see cref="FileTime" />.
        /// </value>
        public DateTime Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTime" /> class.
        /// </summary>
        /// <param name="value">The UTC time to set.</param>
        public FileTime(DateTime value)
        {
            // Kind is not checked; ToFileTimeUtc converts a Local value to UTC before encoding.
            Value = value;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="FileTime" /> to <see cref="DateTime" />.
        /// </summary>
        /// <param name="fileTime">The value of the specified <see cref="FileTime" />.</param>
        /// <returns>
        /// The resulting value of the conversion.
        /// </returns>
        public static implicit operator DateTime(FileTime fileTime)
        {
            return fileTime.Value;
        }

        /// <summary>
        /// Creates a new <see cref="FileTime"/> instance by decoding the specified Windows <i>FILETIME</i> HEX representation.
        /// </summary>
        /// <param name="filetime">The Windows <i>FILETIME</i> value encoded as a HEX string.</param>
        /// <returns>
        /// A <see cref="FileTime"/> instance.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="filetime"/> is <c>null</c>.</exception>
        /// <remarks>
        /// GlobalObjectId.CreationTime is mapped to a Floating-point Windows <i>FILETIME</i> structure.
        /// </remarks>
        public static FileTime Parse(string filetime)
        {
            if (filetime == null)
            {
                throw new ArgumentNullException(nameof(filetime));
            }

            // Expects 16 hex characters for the 8 bytes ToInt64 reads; a negative value makes
            // FromFileTimeUtc throw ArgumentOutOfRangeException.
            return new FileTime(DateTime.FromFileTimeUtc(BitConverter.ToInt64(filetime.ConvertHexToBytes(), 0)));
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation using HEX formatting.
        /// </summary>
        /// <returns>
        /// The string representation of the value of this instance.
        /// </returns>
        public string ToHexString()
        {
            // BitConverter uses machine byte order both here and in ToInt64 in Parse, so the two
            // round-trip on the same machine.
            byte[] values = BitConverter.GetBytes(Value.ToFileTimeUtc());

            byte[] low = new byte[4];
            byte[] high = new byte[4];

            // Low four bytes then high four bytes, the same order as the array, giving 16 hex
            // characters in all.
            Array.Copy(values, low, 4);
            Array.Copy(values, 4, high, 0, 4);

            return low.ConvertBytesToHex() + high.ConvertBytesToHex();
        }
    }
}
