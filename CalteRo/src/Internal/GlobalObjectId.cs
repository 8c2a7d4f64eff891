using System;
using System.Globalization;
using System.Text;
using Tallerel.Utils;
using CalteRo.Ews;

namespace CalteRo.Internal
{
	/// <summary>
	/// See:
	/// https://msdn.microsoft.com/en-us/library/ee157690.aspx
	/// https://msdn.microsoft.com/en-us/library/ee160198.aspx
	/// </summary>
	internal class GlobalObjectId
	{
		private const string globalObjectIdByteArrayId = "040000008200E00074C5B7101A82E008";

		private const string cleanGlobalObjectIdReplacementTime = "00000000";

		private const string reservedSequence = "0000000000000000";

		private const string vCalUidSequence = "7643616C2D55696401000000";

		/// <summary>
		/// Gets a value indicating whether this instance is <c>VCalUid</c>.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is vCal UId; otherwise, <c>false</c>.
		/// </value>
		public bool IsVCalUid { get; private set; }

		/// <summary>
		/// Gets the creation time.
		/// </summary>
		/// <value>
		/// The creation time.
		/// </value>
		public DateTime CreationTime { get; private set; }

		/// <summary>
		/// Gets the exception replace time.
		/// </summary>
		/// <value>
		/// The exception replace time.
		/// </value>
		public DateTime? ExceptionReplaceTime { get; private set; }

		/// <summary>
		/// Gets the data for this instance.
		/// </summary>
		/// <value>
		/// The data.
		/// </value>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Gets the <c>UID</c> for this instance.
		/// </summary>
		/// <value>
		/// The <c>UID</c>.
		/// </value>
		public string Uid
		{
			get
			{
				if (!IsVCalUid)
				{
					return ToHexString();
				}
				// A vCal UID is Data decoded with Encoding.Default, dropping the final byte;
				// otherwise it is the full hex form.
				return Encoding.Default.GetString(Data.Slice(0, Data.Length - 1));
			}
		}

		private GlobalObjectId()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GlobalObjectId"/> class.
		/// </summary>
		/// <param name="creationTime">The creation (UTC) time.</param>
		/// <param name="data">The data.</param>
		public GlobalObjectId(DateTime creationTime, byte[] data) : this(creationTime, null, data)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GlobalObjectId"/> class.
		/// </summary>
		/// <param name="creationTime">The creation (UTC) time.</param>
		/// <param name="exceptionReplaceTime">The exception replace (UTC) time.</param>
		/// <param name="data">The data.</param>
		public GlobalObjectId(DateTime creationTime, DateTime? exceptionReplaceTime, byte[] data)
		{
			CreationTime = creationTime;
			ExceptionReplaceTime = exceptionReplaceTime;
			Data = data;
		}

		/// <summary>
		/// Creates a new <see cref="GlobalObjectId"/> instance by decoding the specified GlobalObjectId HEX string representation of a GlobalObjectId.
		/// </summary>
		/// <param name="id">The HEX string representation of a GlobalObjectId.</param>
		/// <returns>
		/// A <see cref="GlobalObjectId"/> instance.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="id"/> is <c>null</c>.</exception>
		/// <exception cref="FormatException">The <paramref name="id"/> is not valid and cannot be parsed as a GlobalObjectId.</exception>
		public static GlobalObjectId Parse(string id)
		{
			if (id == null)
			{
				throw new ArgumentNullException(nameof(id));
			}
			// Hex layout by character offset: prefix at 0 (32 chars), exception date at 32 (8),
			// creation FILETIME at 40 (16), reserved at 56 (16), data length at 72 (8), data from
			// 80. The 80-character check keeps the fixed-offset Substring calls below in range.
			if (id.Length < 4 * 20)
			{
				throw new FormatException("The supplied value is invalid and does not represent a GlobalObjectId.");
			}

			string byteArrayId = id.Substring(0, globalObjectIdByteArrayId.Length);
			if (byteArrayId != globalObjectIdByteArrayId)
			{
				throw new FormatException("A GlobalObjectId must start with '" + globalObjectIdByteArrayId + "', but found: " + byteArrayId);
			}

			string reservedSequenceHex = id.Substring(7 * 8, reservedSequence.Length);
			if (reservedSequenceHex != reservedSequence)
			{
				throw new FormatException("The supplied value is invalid and does not represent a GlobalObjectId.");
			}

			string dataLengthHex = id.Substring(9 * 8, 8);
			byte[] bytes = dataLengthHex.ConvertHexToBytes();
			int dataLength = bytes.GetLittleEndianIntegerFromByteArray(0);

			// Ensure we have enough bytes to be an actual GlobalObjectId.
			if (id.Length != 4 * 20 + dataLength * 2)
			{
				throw new FormatException(string.Format("The number of data bytes does not the match the expected number. Expected {0} bytes, but found TODO", dataLength));
			}

			// The 104-character guard keeps the 24-character marker read at offset 80 in range.
			if (id.Length >= 13 * 8 && id.Substring(4 * 20, vCalUidSequence.Length) == vCalUidSequence)
			{
				return ParseAsVCalUid(id, dataLength);
			}

			DateTime? exceptionReplaceTime = null;
			string exceptionReplaceTimeHex = id.Substring(4 * 8, 8);
			// Eight zeros mean no exception date. Otherwise the value is 4 hex digits of year, 2
			// of month and 2 of day, and an out-of-range month or day makes the DateTime
			// constructor throw.
			if (exceptionReplaceTimeHex != cleanGlobalObjectIdReplacementTime)
			{
				int year = int.Parse(exceptionReplaceTimeHex.Substring(0, 4), NumberStyles.HexNumber);
				int month = int.Parse(exceptionReplaceTimeHex.Substring(4, 2), NumberStyles.HexNumber);
				int day = int.Parse(exceptionReplaceTimeHex.Substring(6, 2), NumberStyles.HexNumber);
				exceptionReplaceTime = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
			}


			string creationFileUtcTimeHex = id.Substring(5 * 8, 2 * 8);
			DateTime creationTimeUtc = FileTime.Parse(creationFileUtcTimeHex);

			return new GlobalObjectId
			{
				CreationTime = creationTimeUtc,
				ExceptionReplaceTime = exceptionReplaceTime,
				Data = id.Substring(4 * 20, dataLength * 2).ConvertHexToBytes()
			};
		}

		/// <summary>
		/// Only the bytes after the marker are kept, and CreationTime and ExceptionReplaceTime stay
		/// at their defaults. Because the length was already checked, the tail read starts at
		/// offset 80.
		/// </summary>
		private static GlobalObjectId ParseAsVCalUid(string id, int dataLength)
		{
			string uid = id.Substring(id.Length - dataLength * 2, dataLength * 2);
			uid = uid.Substring(vCalUidSequence.Length);

			return new GlobalObjectId
			{
				Data = uid.ConvertHexToBytes(),
				IsVCalUid = true
			};
		}

		/// <summary>
		/// Tries to parse the specified value, to create a <see cref="GlobalObjectId"/>.
		/// </summary>
		/// <param name="id">The HEX string representation of a GlobalObjectId.</param>
		/// <param name="value">The value to populate with the instance.</param>
		/// <returns>
		///   <c>true</c> if the id parameter was converted successfully; otherwise, <c>false</c>.
		/// </returns>
		public static bool TryParse(string id, out GlobalObjectId value)
		{
			// Any failure, including a null id, becomes false.
			try
			{
				value = Parse(id);
			}
			catch (Exception)
			{
				value = null;
			}
			return value != null;
		}

		/// <summary>
		/// Determines whether the specified <c>UID</c> is a valid GlobalObjectId.
		/// </summary>
		/// <param name="id">The <c>UID</c> to determine the validity of.</param>
		/// <returns>
		///   <c>true</c> if <c>UID</c> is a valid GlobalObjectId; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsValid(string id)
		{
			GlobalObjectId value;
			return TryParse(id, out value);
		}

		/// <summary>
		/// Creates a clean <see cref="GlobalObjectId" />, based on this instance.
		/// </summary>
		/// <returns>
		/// A new instance of <see cref="GlobalObjectId" />, which is a "clean" version of this instance.
		/// </returns>
		/// <remarks>
		/// A clean GlobalObjectId is an object representing the master object that owns the
		/// exception in a recurring appointment series. Its ExceptionReplaceTime is not set.
		/// </remarks>
		public GlobalObjectId ToCleanId()
		{
			return new GlobalObjectId(CreationTime, Data);
		}

		/// <summary>
		/// Returns a new random instance of <see cref="GlobalObjectId" />.
		/// </summary>
		/// <returns>
		/// A new instance of <see cref="GlobalObjectId" />.
		/// </returns>
		public static GlobalObjectId New()
		{
			DateTime creationTime = DateTime.UtcNow;
			// 16 random bytes with no exception date, so ToHexString gives 112 characters.
			byte[] data = Guid.NewGuid().ToByteArray();

			var globalObjectId = new GlobalObjectId(creationTime, data);

			return globalObjectId;
		}

		/// <summary>
		/// Converts this instance to its equivalent string representation using HEX formatting.
		/// </summary>
		/// <returns>
		/// A string representation of this instance, using HEX formatting.
		/// </returns>
		public string ToHexString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(globalObjectIdByteArrayId);

			// Zero-fills the date, creation time and reserved slots (8 + 16 + 16 characters) so
			// the length lands at offset 72, where Parse expects it. The length counts the 12
			// marker bytes plus Data.
			if (IsVCalUid)
			{
				sb.Append(cleanGlobalObjectIdReplacementTime);
				sb.Append(reservedSequence);
				sb.Append(reservedSequence);

				sb.Append(BitConverter.GetBytes(Data.Length + (vCalUidSequence.Length / 2)).ConvertBytesToHex());
				sb.Append(vCalUidSequence);
				sb.Append(Data.ConvertBytesToHex());
			}
			else
			{
				if (ExceptionReplaceTime == null)
				{
					sb.Append(cleanGlobalObjectIdReplacementTime);
				}
				else
				{
					// Year keeps its low two bytes and month and day their low byte, matching the
					// 4, 2 and 2 hex digits Parse reads.
					sb.Append(ExceptionReplaceTime.Value.Year.GetBytesBigEndian().ConvertBytesToHex(2, 2));
					sb.Append(ExceptionReplaceTime.Value.Month.GetBytesBigEndian().ConvertBytesToHex(3, 1));
					sb.Append(ExceptionReplaceTime.Value.Day.GetBytesBigEndian().ConvertBytesToHex(3, 1));
				}

				sb.Append(new FileTime(CreationTime).ToHexString());
				sb.Append(reservedSequence);

				// Data.Length as 4 bytes in machine byte order, read back by Parse as
				// little-endian.
				sb.Append(BitConverter.GetBytes(Data.Length).ConvertBytesToHex());
				sb.Append(Data.ConvertBytesToHex());
			}
			return sb.ToString();
		}
	}
}
