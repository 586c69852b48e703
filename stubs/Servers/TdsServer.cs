// Stand-in for the kiosk's remote SQL Server: a small TDS 7.4 server on a loopback port that runs
// what it is sent on a SQLite database. It speaks prelogin (no encryption), login, SQL batches and
// sp_executesql RPCs (int, bigint, bit, float, datetime, uniqueidentifier and nvarchar parameters),
// and answers result sets, row counts and errors. A new database gets BoothDatabase's schema and
// seed data for one booth.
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

namespace StandIns
{
    /// <summary>
    /// Accepts loopback connections and gives each client a background thread. For each client
    /// message, ReadMessage joins packets until the end-of-message bit, Serve picks a handler by
    /// packet type, the handler builds the whole reply in memory, and WriteMessage splits it into
    /// 4096-byte packets. Every database call, including ExecuteNonQuery and ExecuteScalar, takes
    /// dbLock and opens its own SQLite connection, so this server's statements never overlap. Start
    /// must be called before clients can connect, and Dispose stops only the listener.
    /// </summary>
    public class TdsServer : IDisposable
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpListener listener;
        private readonly string connectionString;
        private readonly object dbLock = new object();

        public TdsServer(int port, string databasePath)
        {
            SQLitePCL.Batteries_V2.Init();
            listener = new TcpListener(IPAddress.Loopback, port);
            connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
            if (!File.Exists(databasePath))
                ExecuteNonQuery(BoothDatabase.Schema + BoothDatabase.Seed);
        }

        public TdsServer Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return this;
        }

        /// <summary>Runs SQL on the database directly, e.g. to mark a QR payment as paid.</summary>
        public int ExecuteNonQuery(string sql)
        {
            lock (dbLock)
                using (var connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    using (var command = new SqliteCommand(sql, connection)) return command.ExecuteNonQuery();
                }
        }

        public object ExecuteScalar(string sql)
        {
            lock (dbLock)
                using (var connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    using (var command = new SqliteCommand(sql, connection)) return command.ExecuteScalar();
                }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        if (message == null) return;
                        var reply = new MemoryStream();
                        switch (type)
                        {
                            case 0x12: PreloginReply(reply); break;
                            // The login message is never read, so any credentials are accepted,
                            // unlike SQL Server, which checks them. The reply always names
                            // database DB_SELFUI and packet size 4096, whatever the client asked
                            // for.
                            case 0x10: LoginReply(reply); break;
                            case 0x01: Batch(message, reply); break;
                            case 0x03: Rpc(message, reply); break;
                            case 0x06: Done(reply, 0xFD, 0x0020, 0); break;
                            default: Done(reply, 0xFD, 0, 0); break;
                        }
                        WriteMessage(stream, reply.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExactly(stream, 8);
                if (header == null) return null;
                type = header[0];
                int length = header[2] << 8 | header[3];
                byte[] payload = ReadExactly(stream, length - 8);
                if (payload == null) return null;
                message.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return null;
                read += n;
            }
            return buffer;
        }

        private static void WriteMessage(Stream stream, byte[] payload)
        {
            byte packetId = 1;
            int offset = 0;
            do
            {
                int size = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + size >= payload.Length;
                var packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < payload.Length);
        }

        private static void PreloginReply(MemoryStream reply)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                reply.WriteByte((byte)i);
                reply.WriteByte((byte)(offset >> 8)); reply.WriteByte((byte)offset);
                reply.WriteByte(0); reply.WriteByte((byte)values[i].Length);
                offset += values[i].Length;
            }
            reply.WriteByte(0xFF);
            foreach (var value in values) reply.Write(value, 0, value.Length);
        }

        private static void LoginReply(MemoryStream reply)
        {
            EnvChange(reply, 1, BVarChar("DB_SELFUI"), BVarChar("master"));
            EnvChange(reply, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
            EnvChange(reply, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
            var ack = new MemoryStream();
            ack.WriteByte(1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
            var name = BVarChar("SelfUI TDS stand-in");
            ack.Write(name, 0, name.Length);
            ack.Write(new byte[] { 15, 0, 0x07, 0xD0 }, 0, 4);
            reply.WriteByte(0xAD);
            Write16(reply, (int)ack.Length);
            ack.WriteTo(reply);
            Done(reply, 0xFD, 0, 0);
        }

        private static void EnvChange(MemoryStream reply, byte type, byte[] newValue, byte[] oldValue)
        {
            reply.WriteByte(0xE3);
            Write16(reply, 1 + newValue.Length + oldValue.Length);
            reply.WriteByte(type);
            reply.Write(newValue, 0, newValue.Length);
            reply.Write(oldValue, 0, oldValue.Length);
        }

        private void Batch(byte[] message, MemoryStream reply)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            // The text goes to SQLite unchanged. T-SQL-only syntax therefore comes back as an
            // error token instead of running as it would on SQL Server.
            Execute(sql, new List<SqliteParameter>(), reply, false);
        }

        private void Rpc(byte[] message, MemoryStream reply)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.BaseStream.Position = reader.ReadInt32();
            // The procedure name or id is skipped, so every RPC runs as sp_executesql. Parameter 0
            // is the statement, parameter 1 (the declarations SQL Server uses to type parameters)
            // is dropped, and the rest bind by name.
            int nameLength = reader.ReadUInt16();
            if (nameLength == 0xFFFF) reader.ReadUInt16();
            else reader.ReadBytes(nameLength * 2);
            reader.ReadUInt16();

            string sql = null;
            var parameters = new List<SqliteParameter>();
            for (int index = 0; reader.BaseStream.Position < reader.BaseStream.Length; index++)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                object value = ReadValue(reader);
                if (index == 0) sql = (string)value;
                else if (index > 1) parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
            }
            Execute(sql, parameters, reply, true);
        }

        /// <summary>Reads one parameter's TYPE_INFO and value; text, dates and GUIDs become strings.</summary>
        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    reader.ReadByte();
                    int length = reader.ReadByte();
                    if (length == 0) return null;
                    byte[] data = reader.ReadBytes(length);
                    switch (type)
                    {
                        case 0x26: return length == 1 ? data[0] : length == 2 ? BitConverter.ToInt16(data, 0) : length == 4 ? BitConverter.ToInt32(data, 0) : BitConverter.ToInt64(data, 0);
                        case 0x68: return data[0] != 0 ? 1 : 0;
                        case 0x6D: return length == 4 ? BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0);
                        case 0x24: return new Guid(data).ToString();
                        default:
                            var day = new DateTime(1900, 1, 1).AddDays(length == 8 ? BitConverter.ToInt32(data, 0) : BitConverter.ToUInt16(data, 0));
                            var time = length == 8 ? TimeSpan.FromMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) * 10 / 3.0)) : TimeSpan.FromMinutes(BitConverter.ToUInt16(data, 2));
                            return (day + time).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    }
                case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                    int maxLength = reader.ReadUInt16();
                    reader.ReadBytes(5);
                    // Single-byte text is decoded with code page 1254 whatever collation the five
                    // skipped bytes name, where SQL Server would follow that collation.
                    Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1254);
                    if (maxLength == 0xFFFF)
                    {
                        if (reader.ReadUInt64() == ulong.MaxValue) return null;
                        var text = new MemoryStream();
                        for (int chunk; (chunk = reader.ReadInt32()) != 0;) text.Write(reader.ReadBytes(chunk), 0, chunk);
                        return encoding.GetString(text.ToArray());
                    }
                    int size = reader.ReadUInt16();
                    return size == 0xFFFF ? null : encoding.GetString(reader.ReadBytes(size));
                case 0x63:
                    reader.ReadInt32();
                    reader.ReadBytes(5);
                    int ntext = reader.ReadInt32();
                    return ntext == -1 ? null : Encoding.Unicode.GetString(reader.ReadBytes(ntext));
                default:
                    throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported by this stand-in");
            }
        }

        private void Execute(string sql, List<SqliteParameter> parameters, MemoryStream reply, bool rpc)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                lock (dbLock)
                    using (var connection = new SqliteConnection(connectionString))
                    {
                        connection.Open();
                        using (var command = new SqliteCommand(sql, connection))
                        {
                            command.Parameters.AddRange(parameters);
                            using (var reader = command.ExecuteReader())
                            {
                                do
                                {
                                    if (reader.FieldCount > 0) ResultSet(reader, reply, done);
                                } while (reader.NextResult());
                                if (reader.RecordsAffected >= 0) Done(reply, done, 0x0010, reader.RecordsAffected);
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                Error(reply, ex.Message);
                Done(reply, done, 0x0002, 0);
            }
            if (rpc)
            {
                reply.WriteByte(0x79);
                reply.Write(BitConverter.GetBytes(0), 0, 4);
                Done(reply, 0xFE, 0, 0);
            }
            else if (reply.Length == 0) Done(reply, 0xFD, 0, 0);
        }

        private enum Kind { Int, BigInt, Bit, Float, DateTime, Text }

        private static void ResultSet(SqliteDataReader reader, MemoryStream reply, byte done)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            // Column types are guessed per result set from the declared SQLite type and the values
            // read, unlike SQL Server's fixed column types. For example, an INTEGER column holding
            // 5000000000 is sent as bigint.
            var kinds = Enumerable.Range(0, reader.FieldCount).Select(i =>
            {
                string declared = (reader.GetDataTypeName(i) ?? "").ToUpperInvariant();
                var values = rows.Select(r => r[i]).Where(v => v != DBNull.Value).ToList();
                if (declared.Contains("BIT") || declared.Contains("BOOL")) return Kind.Bit;
                if (declared.Contains("DATE")) return Kind.DateTime;
                if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB")) return Kind.Float;
                bool integers = declared.Contains("INT") || values.Count > 0 && values.All(v => v is long);
                if (integers) return declared.Contains("BIGINT") || values.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)) ? Kind.BigInt : Kind.Int;
                if (values.Count > 0 && values.All(v => v is double)) return Kind.Float;
                return Kind.Text;
            }).ToArray();

            reply.WriteByte(0x81);
            Write16(reply, kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                reply.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 }, 0, 6);
                switch (kinds[i])
                {
                    case Kind.Int: reply.WriteByte(0x26); reply.WriteByte(4); break;
                    case Kind.BigInt: reply.WriteByte(0x26); reply.WriteByte(8); break;
                    case Kind.Bit: reply.WriteByte(0x68); reply.WriteByte(1); break;
                    case Kind.Float: reply.WriteByte(0x6D); reply.WriteByte(8); break;
                    case Kind.DateTime: reply.WriteByte(0x6F); reply.WriteByte(8); break;
                    default: reply.WriteByte(0xE7); Write16(reply, 8000); reply.Write(Collation, 0, 5); break;
                }
                var name = BVarChar(reader.GetName(i));
                reply.Write(name, 0, name.Length);
            }
            foreach (var row in rows)
            {
                reply.WriteByte(0xD1);
                for (int i = 0; i < kinds.Length; i++) WriteValue(reply, kinds[i], row[i]);
            }
            Done(reply, done, 0x0010, rows.Count);
        }

        private static void WriteValue(MemoryStream reply, Kind kind, object value)
        {
            if (value == DBNull.Value)
            {
                if (kind == Kind.Text) Write16(reply, 0xFFFF);
                else reply.WriteByte(0);
                return;
            }
            byte[] data;
            switch (kind)
            {
                case Kind.Int: data = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                case Kind.BigInt: data = BitConverter.GetBytes(Convert.ToInt64(value)); break;
                case Kind.Bit: data = new[] { (byte)(Convert.ToInt64(value) != 0 ? 1 : 0) }; break;
                case Kind.Float: data = BitConverter.GetBytes(Convert.ToDouble(value)); break;
                case Kind.DateTime:
                    var moment = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    data = BitConverter.GetBytes((moment.Date - new DateTime(1900, 1, 1)).Days)
                        .Concat(BitConverter.GetBytes((uint)Math.Round(moment.TimeOfDay.TotalMilliseconds * 3 / 10))).ToArray();
                    break;
                default:
                    data = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    Write16(reply, data.Length);
                    reply.Write(data, 0, data.Length);
                    return;
            }
            reply.WriteByte((byte)data.Length);
            reply.Write(data, 0, data.Length);
        }

        private static void Error(MemoryStream reply, string text)
        {
            var body = new MemoryStream();
            body.Write(BitConverter.GetBytes(50000), 0, 4);
            body.WriteByte(1);
            body.WriteByte(16);
            Write16(body, text.Length);
            body.Write(Encoding.Unicode.GetBytes(text), 0, text.Length * 2);
            var server = BVarChar("stand-in");
            body.Write(server, 0, server.Length);
            body.WriteByte(0);
            body.Write(BitConverter.GetBytes(1), 0, 4);
            reply.WriteByte(0xAA);
            Write16(reply, (int)body.Length);
            body.WriteTo(reply);
        }

        private static void Done(MemoryStream reply, byte token, int status, long rows)
        {
            reply.WriteByte(token);
            Write16(reply, status);
            Write16(reply, 0);
            reply.Write(BitConverter.GetBytes(rows), 0, 8);
        }

        private static void Write16(Stream stream, int value)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
        }

        private static byte[] BVarChar(string text) => new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();

        public void Dispose() { listener.Stop(); }
    }
}
