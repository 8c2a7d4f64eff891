// Stand-in for SQL Server: one client connection speaking TDS 7.4 (MS-TDS) without encryption:
// PRELOGIN, LOGIN7, SQL batches and RPC sp_executesql, answered with COLMETADATA/ROW/DONE and ERROR tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        private const byte SqlBatch = 1, Rpc = 3, TabularResult = 4, Attention = 6, Login7 = 16, PreLogin = 18;
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const string ServerName = "SqlServerStandIn";
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        private static readonly DateTime DateTimeEpoch = new DateTime(1900, 1, 1);

        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly Databases _databases;
        private SqliteConnection _connection;
        private int _packetSize = 4096;
        private bool _resetRequested;

        public TdsSession(TcpClient client, Databases databases)
        {
            _client = client;
            _stream = client.GetStream();
            _databases = databases;
        }

        public void Run()
        {
            try
            {
                using (_client)
                {
                    byte[] message;
                    while ((message = ReadMessage(out var type)) != null)
                    {
                        var reply = new BinaryWriter(new MemoryStream());
                        // The reset is only acknowledged here. The connection keeps its database
                        // and session state, whereas SQL Server actually resets them.
                        if (_resetRequested && type != PreLogin && type != Login7)
                        {
                            // ENVCHANGE 18: the RESETCONNECTION flag of the request is acknowledged.
                            Token(reply, 0xE3, w => w.Write(new byte[] { 18, 0, 0 }));
                            _resetRequested = false;
                        }

                        var keepOpen = true;
                        switch (type)
                        {
                            case PreLogin: WritePreLogin(reply); break;
                            case Login7: keepOpen = Login(message, reply); break;
                            case SqlBatch: Execute(Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), null, reply, false); break;
                            case Rpc: RemoteProcedureCall(message, reply); break;
                            case Attention: WriteDone(reply, Done, DoneAttention, 0); break;
                            // Other message types, such as transaction manager requests or bulk
                            // load, get an error here, while SQL Server handles them.
                            default:
                                WriteError(reply, 50000, $"TDS message type {type} is not supported by the SQL Server stand-in.", 16);
                                WriteDone(reply, Done, DoneError, 0);
                                break;
                        }

                        Send(((MemoryStream)reply.BaseStream).ToArray());
                        if (!keepOpen) return;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            finally
            {
                _connection?.Dispose();
            }
        }

        #region Packets

        private byte[] ReadMessage(out byte type)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header)) return null;
                type = header[0];
                if ((header[1] & 0x18) != 0) _resetRequested = true;
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(data)) return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return body.ToArray();
            }
        }

        private bool ReadExactly(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = _stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        private void Send(byte[] payload)
        {
            byte packetId = 1;
            var chunk = _packetSize - 8;
            for (var offset = 0; offset == 0 || offset < payload.Length; offset += chunk)
            {
                var length = Math.Min(chunk, payload.Length - offset);
                var last = offset + length >= payload.Length;
                var packet = new byte[length + 8];
                packet[0] = TabularResult;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                // Every session reports the same SPID here, where SQL Server gives each session
                // its own.
                packet[5] = 51;
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
            }

            _stream.Flush();
        }

        #endregion

        #region Requests

        private static void WritePreLogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS off.
            var options = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            // A client that insists on encryption therefore cannot connect, where SQL Server would
            // negotiate TLS.
            var offset = options.Length * 5 + 1;
            for (var i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
                offset += options[i].Length;
            }

            w.Write((byte)0xFF);
            foreach (var option in options) w.Write(option);
        }

        private bool Login(byte[] message, BinaryWriter w)
        {
            // LOGIN7: PacketSize at 8; the Database offset/length pair at 68.
            _packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(message, 8)));
            // The user name and password in LOGIN7 are never read, so any login is accepted,
            // unlike SQL Server. An empty database name opens master rather than the login's
            // default database.
            var requested = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
            var database = _databases.Find(requested.Length == 0 ? "master" : requested);
            if (database == null)
            {
                WriteError(w, 4060, $"Cannot open database \"{requested}\" requested by the login. The login failed.", 11);
                WriteDone(w, Done, DoneError, 0);
                return false;
            }

            _connection = _databases.Open(database);
            WriteEnvChange(w, 1, database, "master");
            Token(w, 0xE3, b =>
            {
                b.Write((byte)7);
                b.Write((byte)Collation.Length);
                b.Write(Collation);
                b.Write((byte)0);
            });
            Token(w, 0xAD, b =>
            {
                b.Write((byte)1);
                // TDS 7.4 is acknowledged whatever version the client asked for, whereas SQL
                // Server answers with the version both sides support.
                b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                WriteBVarChar(b, "Microsoft SQL Server");
                b.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            WriteEnvChange(w, 4, _packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            WriteDone(w, Done, 0, 0);
            return true;
        }

        private void RemoteProcedureCall(byte[] message, BinaryWriter w)
        {
            var p = BitConverter.ToInt32(message, 0);
            var nameLength = BitConverter.ToUInt16(message, p);
            p += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                // Of the well-known procedure ids only sp_executesql is run. The others, such as
                // sp_prepare or sp_execute, end in error 2812 here, though SQL Server would
                // execute them.
                procedure = BitConverter.ToUInt16(message, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(message, p);
                p += 2;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(message, p, nameLength * 2);
                p += nameLength * 2;
            }

            p += 2;
            var parameters = new List<KeyValuePair<string, object>>();
            try
            {
                while (p < message.Length && message[p] != 0xFF)
                {
                    var name = Encoding.Unicode.GetString(message, p + 1, message[p] * 2);
                    // The parameter status byte is skipped, so output parameters are never sent
                    // back as SQL Server would.
                    p += 1 + message[p] * 2 + 1;
                    parameters.Add(new KeyValuePair<string, object>(name, ReadValue(message, ref p)));
                }

                if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(2812, $"Could not find stored procedure '{procedure}'.");
            }
            catch (SqlError e)
            {
                WriteError(w, e.Number, e.Message, e.Severity);
                WriteDone(w, DoneProc, DoneError, 0);
                return;
            }

            // sp_executesql: @stmt, @params (the declarations), then the parameters themselves.
            Execute((string)parameters[0].Value, parameters.Skip(2), w, true);
        }

        private void Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters, BinaryWriter w, bool inProcedure)
        {
            List<ResultSet> results;
            int affected;
            try
            {
                results = _databases.Execute(_connection, sql, parameters, out affected);
            }
            catch (SqlError e)
            {
                WriteError(w, e.Number, e.Message, e.Severity);
                WriteDone(w, inProcedure ? DoneProc : Done, DoneError, 0);
                return;
            }

            foreach (var result in results)
            {
                WriteColumns(w, result);
                foreach (var row in result.Rows)
                {
                    w.Write((byte)0xD1);
                    for (var i = 0; i < row.Length; i++) WriteValue(w, result.Types[i], row[i]);
                }

                WriteDone(w, inProcedure ? DoneInProc : Done, DoneMore | DoneCount, result.Rows.Count);
            }

            if (inProcedure)
            {
                if (affected >= 0) WriteDone(w, DoneInProc, DoneMore | DoneCount, affected);
                // The return status is always 0 and no RETURNVALUE tokens follow, unlike SQL
                // Server, which returns output parameter values.
                w.Write((byte)0x79);
                w.Write(0);
                WriteDone(w, DoneProc, 0, 0);
            }
            else
            {
                WriteDone(w, Done, affected >= 0 ? DoneCount : (ushort)0, Math.Max(affected, 0));
            }
        }

        /// <summary>Reads one RPC parameter: its TYPE_INFO, then its value.</summary>
        private static object ReadValue(byte[] m, ref int p)
        {
            var type = m[p++];
            int length;
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: length = 1; type = 0x26; break;
                case 0x32: length = 1; type = 0x68; break;
                case 0x34: length = 2; type = 0x26; break;
                case 0x38: length = 4; type = 0x26; break;
                case 0x7F: length = 8; type = 0x26; break;
                case 0x3B: length = 4; type = 0x6D; break;
                case 0x3E: length = 8; type = 0x6D; break;
                case 0x3A: length = 4; type = 0x6F; break;
                case 0x3D: length = 8; type = 0x6F; break;
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6E:
                    p++;
                    length = m[p++];
                    break;
                case 0x6A: case 0x6C:
                {
                    var scale = m[p + 2];
                    p += 3;
                    length = m[p++];
                    if (length == 0) return null;
                    var bits = new int[3];
                    for (var i = 1; i < length && i <= 12; i++) bits[(i - 1) / 4] |= m[p + i] << (8 * ((i - 1) % 4));
                    var value = new decimal(bits[0], bits[1], bits[2], m[p] == 0, scale);
                    p += length;
                    return value;
                }
                case 0x28: case 0x2A: case 0x2B:
                {
                    var scale = type == 0x28 ? (byte)0 : m[p++];
                    length = m[p++];
                    if (length == 0) return null;
                    var timeLength = type == 0x28 ? 0 : length - 3 - (type == 0x2B ? 2 : 0);
                    var time = Little(m, p, timeLength);
                    for (var i = scale; i < 7; i++) time *= 10;
                    var value = DateTime.MinValue.AddDays(Little(m, p + timeLength, 3)).AddTicks(time);
                    p += length;
                    return value;
                }
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    var max = BitConverter.ToUInt16(m, p);
                    p += type == 0xA5 || type == 0xAD ? 2 : 7;
                    byte[] data;
                    if (max == 0xFFFF)
                    {
                        var total = BitConverter.ToUInt64(m, p);
                        p += 8;
                        if (total == ulong.MaxValue) return null;
                        var chunks = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(m, p)) != 0; p += 4 + chunk)
                            chunks.Write(m, p + 4, chunk);
                        p += 4;
                        data = chunks.ToArray();
                    }
                    else
                    {
                        var size = BitConverter.ToUInt16(m, p);
                        p += 2;
                        if (size == 0xFFFF) return null;
                        data = new byte[size];
                        Buffer.BlockCopy(m, p, data, 0, size);
                        p += size;
                    }

                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) :
                        type == 0xA7 || type == 0xAF ? (object)Encoding.GetEncoding(1252).GetString(data) : data;
                }
                default:
                    // Types not listed above, such as time, xml or table-valued parameters, are
                    // refused here, though SQL Server accepts them.
                    throw new SqlError(8016, $"The parameter type 0x{type:X2} is not supported by the SQL Server stand-in.");
            }

            if (length == 0) return null;
            object result;
            switch (type)
            {
                case 0x26: result = length == 1 ? m[p] : length == 2 ? BitConverter.ToInt16(m, p) : length == 4 ? BitConverter.ToInt32(m, p) : (object)BitConverter.ToInt64(m, p); break;
                case 0x68: result = m[p] != 0; break;
                case 0x6D: result = length == 4 ? BitConverter.ToSingle(m, p) : BitConverter.ToDouble(m, p); break;
                case 0x24: result = new Guid(m.Skip(p).Take(16).ToArray()); break;
                case 0x6E: result = (length == 4 ? BitConverter.ToInt32(m, p) : (long)BitConverter.ToInt32(m, p) << 32 | BitConverter.ToUInt32(m, p + 4)) / 10000m; break;
                default:
                    result = length == 4
                        ? DateTimeEpoch.AddDays(BitConverter.ToUInt16(m, p)).AddMinutes(BitConverter.ToUInt16(m, p + 2))
                        : DateTimeEpoch.AddDays(BitConverter.ToInt32(m, p)).AddTicks((long)Math.Round(BitConverter.ToUInt32(m, p + 4) * 10000000.0 / 300));
                    break;
            }

            p += length;
            return result;
        }

        private static long Little(byte[] m, int p, int length)
        {
            long value = 0;
            for (var i = length - 1; i >= 0; i--) value = (value << 8) | m[p + i];
            return value;
        }

        #endregion

        #region Tokens

        private static void WriteColumns(BinaryWriter w, ResultSet result)
        {
            w.Write((byte)0x81);
            w.Write((ushort)result.Types.Length);
            for (var i = 0; i < result.Types.Length; i++)
            {
                w.Write(0u);
                // Every column is marked nullable here, while SQL Server reports each column's
                // real nullability.
                w.Write((ushort)0x0001);
                switch (result.Types[i])
                {
                    case ColumnType.TinyInt: w.Write(new byte[] { 0x26, 1 }); break;
                    case ColumnType.SmallInt: w.Write(new byte[] { 0x26, 2 }); break;
                    case ColumnType.Int: w.Write(new byte[] { 0x26, 4 }); break;
                    case ColumnType.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                    case ColumnType.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                    case ColumnType.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                    case ColumnType.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                    case ColumnType.DateTime2: w.Write(new byte[] { 0x2A, 7 }); break;
                    // Binary and character columns are always described as varbinary(max) and
                    // nvarchar(max), whatever length they were declared with.
                    case ColumnType.VarBinary: w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                    default:
                        w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                        w.Write(Collation);
                        break;
                }

                WriteBVarChar(w, result.Names[i].Length > 128 ? "" : result.Names[i]);
            }
        }

        private static void WriteValue(BinaryWriter w, ColumnType type, object value)
        {
            switch (type)
            {
                case ColumnType.VarBinary:
                case ColumnType.NVarChar:
                    if (value == null)
                    {
                        w.Write(ulong.MaxValue);
                        return;
                    }

                    var data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    w.Write((ulong)data.Length);
                    if (data.Length > 0)
                    {
                        w.Write(data.Length);
                        w.Write(data);
                    }

                    w.Write(0);
                    return;
            }

            if (value == null)
            {
                w.Write((byte)0);
                return;
            }

            switch (type)
            {
                case ColumnType.TinyInt: w.Write((byte)1); w.Write(Convert.ToByte(value)); break;
                case ColumnType.SmallInt: w.Write((byte)2); w.Write(Convert.ToInt16(value)); break;
                case ColumnType.Int: w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
                case ColumnType.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
                case ColumnType.Bit: w.Write((byte)1); w.Write(Convert.ToBoolean(value)); break;
                case ColumnType.Float: w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
                case ColumnType.DateTime:
                {
                    var date = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write((date.Date - DateTimeEpoch).Days);
                    w.Write((uint)Math.Min(300 * 86400 - 1, Math.Round(date.TimeOfDay.Ticks * 300.0 / 10000000)));
                    break;
                }
                case ColumnType.DateTime2:
                {
                    var date = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write(BitConverter.GetBytes(date.TimeOfDay.Ticks), 0, 5);
                    w.Write(BitConverter.GetBytes((date.Date - DateTime.MinValue).Days), 0, 3);
                    break;
                }
            }
        }

        private static void WriteError(BinaryWriter w, int number, string message, byte severity)
        {
            Token(w, 0xAA, b =>
            {
                b.Write(number);
                // State and line number are always 1 here, where SQL Server reports the actual
                // values.
                b.Write((byte)1);
                b.Write(severity);
                b.Write((ushort)message.Length);
                b.Write(Encoding.Unicode.GetBytes(message));
                WriteBVarChar(b, ServerName);
                WriteBVarChar(b, "");
                b.Write(1);
            });
        }

        private static void WriteEnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            Token(w, 0xE3, b =>
            {
                b.Write(type);
                WriteBVarChar(b, newValue);
                WriteBVarChar(b, oldValue);
            });
        }

        private static void WriteDone(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        /// <summary>Writes a token whose body follows a two-byte length.</summary>
        private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            var buffer = new MemoryStream();
            body(new BinaryWriter(buffer));
            w.Write(token);
            w.Write((ushort)buffer.Length);
            w.Write(buffer.ToArray());
        }

        private static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        #endregion
    }
}
