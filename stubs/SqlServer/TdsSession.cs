// Stands in for Microsoft SQL Server, which can't be had here: one client connection speaking
// TDS 7.4 ([MS-TDS]) as far as Mono's System.Data.SqlClient needs it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one TCP connection: PRELOGIN, LOGIN7, then SQL batches and RPC requests until the
    /// client goes away.
    /// </summary>
    internal sealed class TdsSession
    {
        private const byte SqlBatchPacket = 1;
        private const byte RpcPacket = 3;
        private const byte ReplyPacket = 4;
        private const byte Login7Packet = 16;
        private const byte PreloginPacket = 18;

        private const byte DoneToken = 0xFD;
        private const byte DoneProcToken = 0xFE;
        private const byte DoneInProcToken = 0xFF;
        private const ushort DoneMore = 0x01;
        private const ushort DoneError = 0x02;
        private const ushort DoneCount = 0x10;
        private const ushort SelectCommand = 0xC1;

        /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, flags 0xD0, sort id 52.</summary>
        private static readonly byte[] _collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime _sqlEpoch = new DateTime(1900, 1, 1);

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly SqlEngine _engine;
        private int _packetSize = 4096;

        public TdsSession(TcpClient client, SqlEngine engine)
        {
            _client = client;
            _stream = client.GetStream();
            _engine = engine;
        }

        /// <summary>
        /// Closes the connection; Run then ends.
        /// </summary>
        public void Close()
        {
            _client.Close();
        }

        /// <summary>
        /// Serves requests until the client disconnects or the session is closed. Packet types
        /// other than PRELOGIN, LOGIN7, SQL batch and RPC (attention, transaction manager, bulk
        /// load) get an ERROR reply: Mono's SqlClient sends none of them for plain commands.
        /// </summary>
        public void Run()
        {
            try
            {
                byte type;
                byte[] payload;
                while (ReadMessage(out type, out payload))
                {
                    switch (type)
                    {
                        case PreloginPacket:
                            Send(Prelogin());
                            break;
                        case Login7Packet:
                            Send(Login(payload));
                            break;
                        case SqlBatchPacket:
                        case RpcPacket:
                            Send(Request(type, payload));
                            break;
                        default:
                            Send(Failure(DoneToken, 50000, string.Format("TDS packet type {0} is not supported by the SQL Server stand-in.", type)));
                            break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            catch (Exception ex)
            {
                // Never let a malformed request take down the process hosting the server.
                Console.Error.WriteLine("SQL Server stand-in: connection dropped: {0}", ex);
            }
            finally
            {
                _client.Close();
            }
        }

        #region Packets

        /// <summary>
        /// Reads packets up to the one marked end-of-message; false when the client has gone.
        /// </summary>
        private bool ReadMessage(out byte type, out byte[] payload)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header, header.Length))
                {
                    payload = null;
                    return false;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[Math.Max(0, length - 8)];
                if (!ReadExactly(body, body.Length))
                {
                    payload = null;
                    return false;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    payload = message.ToArray();
                    return true;
                }
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int read = _stream.Read(buffer, done, count - done);
                if (read <= 0)
                {
                    return false;
                }
                done += read;
            }
            return true;
        }

        /// <summary>
        /// Sends a reply message, split into packets of the negotiated size.
        /// </summary>
        private void Send(byte[] payload)
        {
            int chunk = _packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length == payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = ReplyPacket;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                // Every session and every reply carries the same SPID 51, whereas SQL Server gives
                // each connection its own.
                packet[5] = 51; // SPID
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < payload.Length);
        }

        #endregion

        #region Login

        /// <summary>
        /// PRELOGIN reply: version, encryption not supported (no TLS), no instance check, no MARS.
        /// </summary>
        private static byte[] Prelogin()
        {
            byte[][] options =
            {
                new byte[] { 14, 0, 0x0F, 0xA0, 0, 0 }, // VERSION 14.0.4000
                new byte[] { 2 },                       // ENCRYPTION: ENCRYPT_NOT_SUP
                new byte[] { 0 },                       // INSTOPT
                new byte[0],                            // THREADID
                new byte[] { 0 }                        // MARS off
            };
            MemoryStream result = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                result.WriteByte((byte)i);
                result.WriteByte((byte)(offset >> 8));
                result.WriteByte((byte)offset);
                result.WriteByte(0);
                result.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            result.WriteByte(0xFF);
            foreach (byte[] option in options)
            {
                result.Write(option, 0, option.Length);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Accepts any LOGIN7: ENVCHANGEs for database, collation, language and packet size,
        /// LOGINACK for TDS 7.4, DONE.
        /// </summary>
        private byte[] Login(byte[] login)
        {
            int requestedSize = BitConverter.ToInt32(login, 8);
            int databaseOffset = BitConverter.ToUInt16(login, 68);
            int databaseLength = BitConverter.ToUInt16(login, 70);
            // The requested database is reported as current without any check that it exists,
            // while SQL Server refuses a login to a database it does not have.
            string database = databaseLength == 0 ? "master" : Encoding.Unicode.GetString(login, databaseOffset, databaseLength * 2);
            int packetSize = requestedSize >= 512 && requestedSize <= 32767 ? requestedSize : 4096;

            MemoryStream result = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(result);
            WriteEnvChange(writer, 1, database, "master");
            WriteToken(writer, 0xE3, w =>
            {
                w.Write((byte)7); // SQL collation
                w.Write((byte)_collation.Length);
                w.Write(_collation);
                w.Write((byte)0);
            });
            WriteEnvChange(writer, 2, "us_english", "");
            WriteToken(writer, 0xAD, w =>
            {
                w.Write((byte)1);                           // SQL_TSQL
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
                WriteBVarChar(w, "Microsoft SQL Server");
                w.Write(new byte[] { 14, 0, 0x0F, 0xA0 });
            });
            WriteEnvChange(writer, 4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            WriteDone(writer, DoneToken, 0, 0, 0);
            byte[] reply = result.ToArray();
            _packetSize = packetSize;
            return reply;
        }

        #endregion

        #region Requests

        /// <summary>
        /// Answers a SQL batch or an RPC request (a stored procedure by name, or sp_executesql).
        /// </summary>
        private byte[] Request(byte type, byte[] payload)
        {
            bool rpc = type == RpcPacket;
            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
                int headers = reader.ReadInt32(); // ALL_HEADERS, TDS 7.2 and later
                reader.BaseStream.Position = headers;
                if (!rpc)
                {
                    string sql = Encoding.Unicode.GetString(reader.ReadBytes(payload.Length - headers));
                    return Results(_engine.Execute(sql, new List<KeyValuePair<string, object>>()), false);
                }

                ushort nameLength = reader.ReadUInt16();
                string name = nameLength == 0xFFFF
                    ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "unsupported procedure id")
                    : ReadUnicode(reader, nameLength);
                reader.ReadUInt16(); // option flags
                List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    string parameterName = ReadUnicode(reader, reader.ReadByte());
                    if (parameterName.Length > 0 && parameterName[0] != '@')
                    {
                        parameterName = "@" + parameterName;
                    }
                    // The status flags are skipped, so output parameters are treated as inputs and
                    // no RETURNVALUE tokens are sent back, unlike SQL Server.
                    reader.ReadByte(); // status flags
                    parameters.Add(new KeyValuePair<string, object>(parameterName, ReadValue(reader)));
                }

                if (!string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    return Results(_engine.ExecuteProcedure(name, parameters), true);
                }
                if (parameters.Count == 0 || !(parameters[0].Value is string))
                {
                    throw new SqlFailure(50000, "sp_executesql needs a statement.");
                }
                // 0: the statement, 1: the parameter declarations, then the parameters.
                return Results(_engine.Execute((string)parameters[0].Value, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2))), true);
            }
            catch (SqlFailure ex)
            {
                return Failure(rpc ? DoneProcToken : DoneToken, ex.Number, ex.Message);
            }
            catch (Exception ex)
            {
                return Failure(rpc ? DoneProcToken : DoneToken, 50000, ex.Message);
            }
        }

        /// <summary>
        /// Reads one RPC parameter value (TYPE_INFO then data) as a value SQLite can bind.
        /// </summary>
        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                    reader.ReadByte();
                    switch (reader.ReadByte())
                    {
                        case 0:
                            return null;
                        case 1:
                            return (long)reader.ReadByte();
                        case 2:
                            return (long)reader.ReadInt16();
                        case 4:
                            return (long)reader.ReadInt32();
                        default:
                            return reader.ReadInt64();
                    }
                case 0x6F: // DATETIMN
                    reader.ReadByte();
                    if (reader.ReadByte() == 0)
                    {
                        return null;
                    }
                    int days = reader.ReadInt32();
                    long ticks300 = reader.ReadUInt32();
                    return _sqlEpoch.AddDays(days).AddTicks(ticks300 * 100000 / 3).ToString(SqlEngine.DateTimeFormat, CultureInfo.InvariantCulture);
                case 0xE7: // NVARCHAR
                {
                    ushort maxLength = reader.ReadUInt16();
                    reader.ReadBytes(5); // collation
                    byte[] data;
                    if (maxLength == 0xFFFF)
                    {
                        data = ReadPartiallyLengthPrefixed(reader);
                    }
                    else
                    {
                        ushort length = reader.ReadUInt16();
                        data = length == 0xFFFF ? null : reader.ReadBytes(length);
                    }
                    return data == null ? null : Encoding.Unicode.GetString(data);
                }
                case 0x63: // NTEXT
                {
                    reader.ReadInt32();
                    reader.ReadBytes(5); // collation
                    int length = reader.ReadInt32();
                    return length < 0 ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
                }
                default:
                    // Only the parameter types above are read. Others, such as float, decimal or
                    // varbinary, make the whole request fail here, while SQL Server accepts them.
                    throw new SqlFailure(50000, string.Format("Parameter type 0x{0:X2} is not supported by the SQL Server stand-in.", type));
            }
        }

        /// <summary>
        /// Reads a PLP value (NVARCHAR(MAX)): total length, then chunks up to a zero-length one.
        /// </summary>
        private static byte[] ReadPartiallyLengthPrefixed(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream data = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
            {
                data.Write(reader.ReadBytes(chunk), 0, chunk);
            }
            return data.ToArray();
        }

        private static string ReadUnicode(BinaryReader reader, int characters)
        {
            return Encoding.Unicode.GetString(reader.ReadBytes(characters * 2));
        }

        #endregion

        #region Tokens

        /// <summary>
        /// Result sets then DONE tokens: plain DONEs for a batch; for RPC, DONEINPROCs,
        /// RETURNSTATUS 0 and a final DONEPROC.
        /// </summary>
        private static byte[] Results(BatchResult result, bool rpc)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            byte done = rpc ? DoneInProcToken : DoneToken;
            bool countOnly = result.ResultSets.Count == 0 || result.RecordsAffected > 0;
            for (int i = 0; i < result.ResultSets.Count; i++)
            {
                ResultSet set = result.ResultSets[i];
                WriteColumns(writer, set);
                foreach (object[] row in set.Rows)
                {
                    WriteRow(writer, set, row);
                }
                bool more = rpc || countOnly || i < result.ResultSets.Count - 1;
                WriteDone(writer, done, (ushort)(DoneCount | (more ? DoneMore : 0)), SelectCommand, set.Rows.Count);
            }
            if (countOnly)
            {
                ushort status = (ushort)((result.RecordsAffected >= 0 ? DoneCount : 0) | (rpc ? DoneMore : 0));
                WriteDone(writer, done, status, 0, Math.Max(0, result.RecordsAffected));
            }
            if (rpc)
            {
                writer.Write((byte)0x79); // RETURNSTATUS
                writer.Write(0);
                WriteDone(writer, DoneProcToken, 0, 0, 0);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// ERROR (class 16, so the client throws SqlException) and a final DONE with the error bit.
        /// </summary>
        private static byte[] Failure(byte doneToken, int number, string message)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            WriteToken(writer, 0xAA, w =>
            {
                w.Write(number);
                w.Write((byte)1);  // state
                w.Write((byte)16); // class
                w.Write((ushort)message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                WriteBVarChar(w, "SqlServerStandIn");
                WriteBVarChar(w, "");
                w.Write(1); // line number
            });
            WriteDone(writer, doneToken, DoneError, 0, 0);
            return stream.ToArray();
        }

        private static void WriteColumns(BinaryWriter writer, ResultSet set)
        {
            writer.Write((byte)0x81); // COLMETADATA
            writer.Write((ushort)set.Names.Length);
            for (int i = 0; i < set.Names.Length; i++)
            {
                writer.Write(0);         // user type
                // Every column is declared nullable and only five wire types are used, so a bit,
                // float or varchar column does not come back with the type SQL Server would
                // report.
                writer.Write((ushort)1); // nullable
                switch (set.Kinds[i])
                {
                    case ColumnKind.Int:
                    case ColumnKind.BigInt:
                        writer.Write((byte)0x26); // INTN
                        writer.Write((byte)(set.Kinds[i] == ColumnKind.Int ? 4 : 8));
                        break;
                    case ColumnKind.DateTime:
                        writer.Write((byte)0x6F); // DATETIMN
                        writer.Write((byte)8);
                        break;
                    case ColumnKind.NVarChar:
                        writer.Write((byte)0xE7); // NVARCHAR(4000)
                        writer.Write((ushort)8000);
                        writer.Write(_collation);
                        break;
                    default:
                        writer.Write((byte)0x63); // NTEXT
                        writer.Write(int.MaxValue);
                        writer.Write(_collation);
                        writer.Write((byte)0); // no table name parts
                        break;
                }
                WriteBVarChar(writer, set.Names[i]);
            }
        }

        private static void WriteRow(BinaryWriter writer, ResultSet set, object[] row)
        {
            writer.Write((byte)0xD1); // ROW
            for (int i = 0; i < row.Length; i++)
            {
                object value = row[i];
                switch (set.Kinds[i])
                {
                    case ColumnKind.Int:
                    case ColumnKind.BigInt:
                        if (value == null)
                        {
                            writer.Write((byte)0);
                        }
                        else if (set.Kinds[i] == ColumnKind.Int)
                        {
                            writer.Write((byte)4);
                            writer.Write((int)value);
                        }
                        else
                        {
                            writer.Write((byte)8);
                            writer.Write((long)value);
                        }
                        break;
                    case ColumnKind.DateTime:
                        if (value == null)
                        {
                            writer.Write((byte)0);
                        }
                        else
                        {
                            DateTime time = (DateTime)value;
                            long ticks300 = (time.TimeOfDay.Ticks * 3 + 50000) / 100000;
                            int days = (int)(time.Date - _sqlEpoch).TotalDays;
                            if (ticks300 >= 300L * 86400)
                            {
                                ticks300 = 0;
                                days++;
                            }
                            writer.Write((byte)8);
                            writer.Write(days);
                            writer.Write((uint)ticks300);
                        }
                        break;
                    case ColumnKind.NVarChar:
                        if (value == null)
                        {
                            writer.Write(ushort.MaxValue);
                        }
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes((string)value);
                            writer.Write((ushort)text.Length);
                            writer.Write(text);
                        }
                        break;
                    default:
                        if (value == null)
                        {
                            writer.Write((byte)0); // no text pointer
                        }
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes((string)value);
                            writer.Write((byte)16);
                            writer.Write(new byte[16]); // text pointer
                            writer.Write(new byte[8]);  // timestamp
                            writer.Write(text.Length);
                            writer.Write(text);
                        }
                        break;
                }
            }
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, ushort command, long rows)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write(command);
            writer.Write(rows);
        }

        private static void WriteEnvChange(BinaryWriter writer, byte type, string newValue, string oldValue)
        {
            WriteToken(writer, 0xE3, w =>
            {
                w.Write(type);
                WriteBVarChar(w, newValue);
                WriteBVarChar(w, oldValue);
            });
        }

        /// <summary>
        /// Writes a token whose body is preceded by its USHORT length.
        /// </summary>
        private static void WriteToken(BinaryWriter writer, byte token, Action<BinaryWriter> body)
        {
            MemoryStream content = new MemoryStream();
            body(new BinaryWriter(content));
            writer.Write(token);
            writer.Write((ushort)content.Length);
            writer.Write(content.ToArray());
        }

        private static void WriteBVarChar(BinaryWriter writer, string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        #endregion
    }
}
