using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// One client connection: reads TDS messages (PRELOGIN, LOGIN7, SQL batch, RPC, attention)
    /// and answers them, running the SQL through its own SqlEngine.
    /// </summary>
    public class TdsSession
    {
        private const byte PacketSqlBatch = 1, PacketRpc = 3, PacketReply = 4, PacketAttention = 6,
            PacketLogin7 = 16, PacketPrelogin = 18;

        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly string dataFolder;
        private SqlEngine engine;
        private int packetSize = 4096;

        public TdsSession(TcpClient client, string dataFolder)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.dataFolder = dataFolder;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while (ReadMessage(out type, out message))
                {
                    switch (type)
                    {
                        case PacketPrelogin: SendPrelogin(); break;
                        case PacketLogin7: Login(message); break;
                        case PacketSqlBatch: RunBatch(message); break;
                        case PacketRpc: RunRpc(message); break;
                        case PacketAttention: Send(new TokenWriter().Done(TokenWriter.DoneAttention, 0, 0)); break;
                        default: Send(new TokenWriter().Error(0, 16, "Unsupported request type " + type).Done(TokenWriter.DoneError, 0, 0)); break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            finally
            {
                if (engine != null)
                    engine.Dispose();
                client.Close();
            }
        }

        /// <summary>Reads packets up to the one marked end-of-message; false when the client left.</summary>
        private bool ReadMessage(out byte type, out byte[] message)
        {
            MemoryStream body = new MemoryStream();
            type = 0;
            message = null;
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadFully(header, 8))
                    return false;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] payload = new byte[length - 8];
                if (!ReadFully(payload, payload.Length))
                    return false;
                body.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message = body.ToArray();
            return true;
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                    return false;
                done += n;
            }
            return true;
        }

        /// <summary>Sends a reply split into packets of the negotiated size.</summary>
        private void Send(TokenWriter tokens)
        {
            byte[] data = tokens.ToArray();
            int chunk = packetSize - 8, offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] packet = new byte[n + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                // Bytes 4 to 7 stay zero, so the reply names no SPID, where SQL Server puts the
                // session's SPID in bytes 4 and 5.
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
            stream.Flush();
        }

        /// <summary>PRELOGIN reply: version, no encryption, no instance, no MARS.</summary>
        private void SendPrelogin()
        {
            byte[][] values =
            {
                new byte[] { 16, 0, 0x03, 0xE8, 0, 0 },  // VERSION 16.0.1000
                new byte[] { 2 },                       // ENCRYPTION: not supported
                new byte[] { 0 },                       // INSTOPT
                new byte[0],                            // THREADID
                new byte[] { 0 }                        // MARS off
            };
            MemoryStream ms = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                ms.WriteByte((byte)i);
                ms.WriteByte((byte)(offset >> 8));
                ms.WriteByte((byte)offset);
                ms.WriteByte(0);
                ms.WriteByte((byte)values[i].Length);
                offset += values[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] v in values)
                ms.Write(v, 0, v.Length);
            Send(new TokenWriter().Raw(ms.ToArray()));
        }

        private void Login(byte[] login)
        {
            // Only packet size and database are read from LOGIN7, and user name and password are
            // not checked, so any login succeeds if the database opens, unlike SQL Server.
            int requested = BitConverter.ToInt32(login, 8);
            if (requested >= 512 && requested <= 32767)
                packetSize = requested;
            int dbOffset = BitConverter.ToUInt16(login, 68), dbLength = BitConverter.ToUInt16(login, 70);
            string database = Encoding.Unicode.GetString(login, dbOffset, dbLength * 2);
            if (database.Length == 0)
                database = SqlEngine.MasterName;

            TokenWriter reply = new TokenWriter();
            try
            {
                engine = new SqlEngine(dataFolder, database);
            }
            catch (SqlError e)
            {
                Send(reply.Error(e.Number, 11, e.Message).Error(18456, 14, "Login failed.").Done(TokenWriter.DoneError, 0, 0));
                return;
            }
            reply.EnvChangeDatabase(engine.DatabaseName)
                 .EnvChangeCollation()
                 .EnvChangePacketSize(packetSize)
                 .LoginAck()
                 .Done(0, 0, 0);
            Send(reply);
        }

        private static int SkipAllHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private void RunBatch(byte[] message)
        {
            int start = SkipAllHeaders(message);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            TokenWriter reply = new TokenWriter();
            engine.Run(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), reply, false);
            Send(reply);
        }

        /// <summary>RPC: only sp_executesql (statement, declarations, then the parameters).</summary>
        private void RunRpc(byte[] message)
        {
            TdsReader r = new TdsReader(message, SkipAllHeaders(message));
            ushort nameLength = r.UShort();
            string procName = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
            r.UShort(); // option flags
            TokenWriter reply = new TokenWriter();
            // Procedures other than sp_executesql, including ones sent by ID other than 10, get
            // error 2812 here, where SQL Server runs them.
            if (!procName.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                Send(reply.Error(2812, 16, "Could not find stored procedure '" + procName + "'.").Done(TokenWriter.DoneError, 0, 0));
                return;
            }
            List<KeyValuePair<string, object>> parms = new List<KeyValuePair<string, object>>();
            try
            {
                while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0x80)
                {
                    string name = r.Chars(r.Byte());
                    // A parameter marked "default value" (a .NET null) has no default in
                    // sp_executesql, so it counts as not supplied.
                    bool isDefault = (r.Byte() & 0x02) != 0;
                    parms.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
                    if (isDefault)
                        throw new SqlError(8178, "The parameterized query expects the parameter '" + name + "', which was not supplied.");
                }
            }
            catch (SqlError e)
            {
                Send(reply.Error(e.Number, 16, e.Message).Done(TokenWriter.DoneError, 0, 0, 0xFE));
                return;
            }
            string sql = parms.Count > 0 ? parms[0].Value as string : null;
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The declaration string in the second parameter is not read, so values keep the types
            // they arrived with and undeclared or missing ones are not checked, where SQL Server
            // converts to the declared types and reports mismatches.
            for (int i = 2; i < parms.Count; i++)
                values[parms[i].Key.StartsWith("@") ? parms[i].Key : "@" + parms[i].Key] = parms[i].Value;
            engine.Run(sql ?? "", values, reply, true);
            Send(reply);
        }
    }
}
