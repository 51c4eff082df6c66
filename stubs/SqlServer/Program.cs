// SQL Server stand-in, for tests and the start on machines without SQL Server: a small TDS server on
// 127.0.0.1 that runs each request on one in-memory SQLite database and answers in TDS 7.4, as
// System.Data.SqlClient (Mono) reads it. It takes PRELOGIN (no encryption), LOGIN7 (no password
// check), SQLBatch, RPC sp_executesql with named values, and ATTENTION. Column types come from the
// declared SQLite type; SQLite errors come back as SQL errors. The SQL itself is SQLite's dialect.
// Usage: dotnet run --project stubs/SqlServer -- <port> [file.sql ...]  (the files run at start)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Program
    {
        const int PACKET_SIZE = 4096;
        const ushort DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
        const ushort SELECT_COMMAND = 0xC1;
        const ushort PLP = 0xFFFF;
        const ushort SP_EXECUTESQL = 10;
        // Latin1_General, case-insensitive
        static readonly byte[] COLLATION = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        enum ColumnKind { Int, BigInt, Bit, Float, NVarChar, VarBinary }

        static SqliteConnection database;

        public static void Main(string[] args)
        {
            database = new SqliteConnection("Data Source=:memory:");
            database.Open();
            foreach (string file in args.Skip(1))
            {
                using (SqliteCommand command = database.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(file);
                    command.ExecuteNonQuery();
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    byte type;
                    byte[] message;
                    while (ReadMessage(stream, out type, out message))
                    {
                        MemoryStream response = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(response, Encoding.Unicode);
                        switch (type)
                        {
                            case 0x12: PreLogin(writer); break;
                            case 0x10: Login(writer); break;
                            case 0x01: Execute(writer, Encoding.Unicode.GetString(message, AllHeadersLength(message), message.Length - AllHeadersLength(message)), new List<SqliteParameter>()); break;
                            case 0x03: Rpc(writer, message); break;
                            // An ATTENTION only gets its acknowledging DONE here, and nothing is
                            // cancelled, because each batch has already run to completion before
                            // the next message is read; SQL Server cancels the running request.
                            case 0x06: Done(writer, DONE_ATTN, 0, 0); break;
                            default: Error(writer, "The stand-in does not take TDS messages of type 0x" + type.ToString("X2")); break;
                        }
                        Send(stream, response.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message, up to the one with the end-of-message status.
        /// </summary>
        static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, data, data.Length))
                    throw new IOException("connection closed inside a packet");
                body.Write(data, 0, data.Length);
            } while ((header[1] & 0x01) == 0);
            message = body.ToArray();
            return true;
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// Sends a tabular-result message, split into packets of PACKET_SIZE.
        /// </summary>
        static void Send(Stream stream, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PACKET_SIZE - 8, message.Length - offset);
                bool last = offset + length == message.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(message, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < message.Length);
        }

        static void PreLogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION = not supported, INSTOPT, THREADID (empty), MARS off
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int token = 0; token < options.Length; token++)
            {
                w.Write((byte)token);
                WriteBigEndian(w, (ushort)offset);
                WriteBigEndian(w, (ushort)options[token].Length);
                offset += options[token].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options)
                w.Write(option);
        }

        static void Login(BinaryWriter w)
        {
            // The database is always reported as master here, whatever LOGIN7 asked for, whereas
            // SQL Server switches to the requested or default database.
            EnvChange(w, 1, "master");
            Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)COLLATION.Length); t.Write(COLLATION); t.Write((byte)0); });
            // The packet size is fixed here and the size the client requests in LOGIN7 is ignored,
            // whereas SQL Server reports the size the client asked for.
            EnvChange(w, 4, PACKET_SIZE.ToString(CultureInfo.InvariantCulture));
            Token(w, 0xAD, t =>
            {
                t.Write((byte)1);
                t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                WriteBVarChar(t, "SQL Server stand-in");
                t.Write(new byte[] { 16, 0, 0, 0 });
            });
            Done(w, 0, 0, 0);
        }

        static void EnvChange(BinaryWriter w, byte type, string value)
        {
            Token(w, 0xE3, t => { t.Write(type); WriteBVarChar(t, value); WriteBVarChar(t, value); });
        }

        /// <summary>
        /// An RPC request: only sp_executesql, whose first value is the statement; the values after
        /// the parameter declarations bind by name.
        /// </summary>
        static void Rpc(BinaryWriter w, byte[] message)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.BaseStream.Position = AllHeadersLength(message);
            ushort nameLength = r.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == SP_EXECUTESQL ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            r.ReadUInt16();
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                Error(w, "The stand-in runs no procedure but sp_executesql");
                return;
            }
            List<SqliteParameter> values = new List<SqliteParameter>();
            try
            {
                while (r.BaseStream.Position < message.Length && message[r.BaseStream.Position] != 0xFF)
                {
                    string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    // The status byte is skipped, so output parameters never get a RETURNVALUE
                    // token back, unlike SQL Server, which returns their values.
                    r.ReadByte();
                    values.Add(new SqliteParameter(name, ReadValue(r) ?? DBNull.Value));
                }
            }
            catch (NotSupportedException ex)
            {
                Error(w, ex.Message);
                return;
            }
            string statement = Convert.ToString(values[0].Value);
            Execute(w, statement, values.Skip(2).ToList());
        }

        /// <summary>
        /// Reads a TYPE_INFO and the value after it; null for a null value.
        /// </summary>
        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                    r.ReadByte();
                    byte length = r.ReadByte();
                    if (length == 0)
                        return null;
                    if (type == 0x68)
                        return r.ReadByte() != 0;
                    if (type == 0x6D)
                        return length == 4 ? r.ReadSingle() : r.ReadDouble();
                    return length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : (object)r.ReadInt64();
                case 0xE7: // NVARCHAR
                case 0xA5: // BIGVARBINARY
                    ushort maxLength = r.ReadUInt16();
                    if (type == 0xE7)
                        r.ReadBytes(COLLATION.Length);
                    byte[] bytes = maxLength == PLP ? ReadPlp(r) : ReadShortBytes(r);
                    if (bytes == null || type == 0xA5)
                        return bytes;
                    return Encoding.Unicode.GetString(bytes);
                default:
                    throw new NotSupportedException("The stand-in takes no parameters of TDS type 0x" + type.ToString("X2"));
            }
        }

        static byte[] ReadShortBytes(BinaryReader r)
        {
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : r.ReadBytes(length);
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            MemoryStream value = new MemoryStream();
            for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
                value.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
            return value.ToArray();
        }

        /// <summary>
        /// Runs the SQL on the database and writes each result set, then a DONE with the rows
        /// changed; an SQLite error becomes ERROR and DONE (error).
        /// </summary>
        static void Execute(BinaryWriter w, string sql, List<SqliteParameter> values)
        {
            // Here every connection shares one database and runs one request at a time, whereas
            // SQL Server keeps sessions apart and runs them concurrently.
            lock (database)
            {
                try
                {
                    using (SqliteCommand command = database.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.Parameters.AddRange(values);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                    WriteResult(w, reader);
                            } while (reader.NextResult());
                            // The whole batch ends in a single DONE that counts all rows SQLite
                            // changed, whereas SQL Server sends a DONE for each statement.
                            Done(w, reader.RecordsAffected >= 0 ? DONE_COUNT : (ushort)0, 0, Math.Max(reader.RecordsAffected, 0));
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    Error(w, ex.Message);
                }
            }
        }

        static void WriteResult(BinaryWriter w, SqliteDataReader reader)
        {
            // Read before the rows: the declared type, or the storage class of the first row's value.
            ColumnKind[] kinds = Enumerable.Range(0, reader.FieldCount).Select(i => KindOf(reader.GetDataTypeName(i))).ToArray();
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                // Every column is described as nullable with user type 0, whatever its
                // constraints, whereas SQL Server reports each column's real nullability.
                w.Write(0u);
                w.Write((ushort)0x0001);
                WriteTypeInfo(w, kinds[i]);
                WriteBVarChar(w, reader.GetName(i));
            }
            long rows = 0;
            while (reader.Read())
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < kinds.Length; i++)
                    WriteValue(w, kinds[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                rows++;
            }
            Done(w, DONE_COUNT | DONE_MORE, SELECT_COMMAND, rows);
        }

        static ColumnKind KindOf(string typeName)
        {
            string type = typeName.ToUpperInvariant();
            if (type.Contains("BIGINT") || type == "INTEGER")
                return ColumnKind.BigInt;
            if (type.Contains("INT"))
                return ColumnKind.Int;
            if (type.Contains("BIT") || type.Contains("BOOL"))
                return ColumnKind.Bit;
            if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB"))
                return ColumnKind.Float;
            if (type.Contains("BLOB") || type.Contains("BINARY"))
                return ColumnKind.VarBinary;
            return ColumnKind.NVarChar;
        }

        static void WriteTypeInfo(BinaryWriter w, ColumnKind kind)
        {
            switch (kind)
            {
                case ColumnKind.Int: w.Write(new byte[] { 0x26, 4 }); break;
                case ColumnKind.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                case ColumnKind.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                case ColumnKind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                case ColumnKind.NVarChar: w.Write((byte)0xE7); w.Write(PLP); w.Write(COLLATION); break;
                case ColumnKind.VarBinary: w.Write((byte)0xA5); w.Write(PLP); break;
            }
        }

        static void WriteValue(BinaryWriter w, ColumnKind kind, object value)
        {
            switch (kind)
            {
                case ColumnKind.Int:
                case ColumnKind.BigInt:
                case ColumnKind.Bit:
                case ColumnKind.Float:
                    byte[] bytes = value == null ? new byte[0]
                        : kind == ColumnKind.Int ? BitConverter.GetBytes(Convert.ToInt32(value, CultureInfo.InvariantCulture))
                        : kind == ColumnKind.BigInt ? BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture))
                        : kind == ColumnKind.Bit ? new[] { (byte)(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0) }
                        : BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    w.Write((byte)bytes.Length);
                    w.Write(bytes);
                    break;
                default:
                    WritePlp(w, value == null ? null : value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                    break;
            }
        }

        static void WritePlp(BinaryWriter w, byte[] value)
        {
            if (value == null)
            {
                w.Write(ulong.MaxValue);
                return;
            }
            w.Write((ulong)value.Length);
            if (value.Length > 0)
            {
                w.Write((uint)value.Length);
                w.Write(value);
            }
            w.Write(0u);
        }

        static void Error(BinaryWriter w, string message)
        {
            Token(w, 0xAA, t =>
            {
                t.Write(50000);
                t.Write((byte)1);
                t.Write((byte)16);
                t.Write((ushort)message.Length);
                t.Write(Encoding.Unicode.GetBytes(message));
                WriteBVarChar(t, "SQL Server stand-in");
                WriteBVarChar(t, "");
                t.Write(1);
            });
            Done(w, DONE_ERROR, 0, 0);
        }

        static void Done(BinaryWriter w, ushort status, ushort command, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        /// <summary>
        /// A token with a USHORT length before its body.
        /// </summary>
        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream content = new MemoryStream();
            body(new BinaryWriter(content, Encoding.Unicode));
            w.Write(token);
            w.Write((ushort)content.Length);
            w.Write(content.ToArray());
        }

        static void WriteBVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }

        static void WriteBigEndian(BinaryWriter w, ushort value)
        {
            w.Write((byte)(value >> 8));
            w.Write((byte)value);
        }

        static int AllHeadersLength(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }
    }
}
