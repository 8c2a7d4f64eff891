using System;
using System.IO;
using System.Text;

namespace SyreTor.Outlook
{
    /// <summary>
    /// The binary form of an EWS item id for a mailbox item: a compression byte (0, none), the id
    /// storage type (3, mailbox Guid based), the mailbox Guid as a text moniker with a 16-bit
    /// length, a processing instruction (0 item, 1 occurrence), the store entry id with a 16-bit
    /// length and, for an occurrence, its original start as 64-bit UTC ticks. Numbers are little
    /// endian. The id string is its base64 text.
    /// </summary>
    public class EwsId
    {
        private const byte Uncompressed = 0;
        private const byte MailboxGuidBased = 3;
        private const byte ItemInstruction = 0;
        private const byte OccurrenceInstruction = 1;

        public EwsId(Guid mailboxGuid, byte[] entryId, DateTime? originalOccurrenceStartUtc)
        {
            if (entryId == null) throw new ArgumentNullException(nameof(entryId));

            MailboxGuid = mailboxGuid;
            EntryId = entryId;
            OriginalOccurrenceStartUtc = originalOccurrenceStartUtc;
        }

        public Guid MailboxGuid { get; }
        public byte[] EntryId { get; }
        public DateTime? OriginalOccurrenceStartUtc { get; }

        /// <summary>
        /// Throws FormatException for a compressed id, another storage type or a truncated id.
        /// </summary>
        public static EwsId Parse(byte[] binary)
        {
            if (binary == null) throw new ArgumentNullException(nameof(binary));

            try
            {
                using (var reader = new BinaryReader(new MemoryStream(binary)))
                {
                    if (reader.ReadByte() != Uncompressed || reader.ReadByte() != MailboxGuidBased)
                        throw new FormatException("Not an uncompressed mailbox item id");

                    var moniker = Encoding.ASCII.GetString(ReadExactly(reader, reader.ReadUInt16()));
                    var instruction = reader.ReadByte();
                    var entryId = ReadExactly(reader, reader.ReadUInt16());
                    DateTime? originalStart = null;
                    if (instruction == OccurrenceInstruction)
                    {
                        originalStart = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                    }
                    else if (instruction != ItemInstruction)
                    {
                        throw new FormatException("Unknown id processing instruction " + instruction);
                    }

                    return new EwsId(Guid.Parse(moniker), entryId, originalStart);
                }
            }
            catch (EndOfStreamException e)
            {
                throw new FormatException("The id is truncated", e);
            }
        }

        private byte[] ToByteArray()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                var moniker = Encoding.ASCII.GetBytes(MailboxGuid.ToString());
                writer.Write(Uncompressed);
                writer.Write(MailboxGuidBased);
                writer.Write((ushort)moniker.Length);
                writer.Write(moniker);
                writer.Write(OriginalOccurrenceStartUtc.HasValue ? OccurrenceInstruction : ItemInstruction);
                writer.Write((ushort)EntryId.Length);
                writer.Write(EntryId);
                if (OriginalOccurrenceStartUtc.HasValue)
                {
                    writer.Write(OriginalOccurrenceStartUtc.Value.Ticks);
                }
            }

            return stream.ToArray();
        }

        public override string ToString()
        {
            return Convert.ToBase64String(ToByteArray());
        }

        private static byte[] ReadExactly(BinaryReader reader, int count)
        {
            var bytes = reader.ReadBytes(count);
            if (bytes.Length != count) throw new EndOfStreamException();
            return bytes;
        }
    }
}
