// Stand-in for Microsoft SQL Server: speaks enough of the TDS 7.4 protocol for System.Data.SqlClient to
// log in without encryption and call stored procedures (RPC requests with named parameters of types
// nvarchar, varchar, int, tinyint and uniqueidentifier, input and output). The procedures themselves
// are in Procedures.cs.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 and answers each connection's requests until the client leaves.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        const byte NVarChar = 0xE7, VarChar = 0xA7, IntN = 0x26, Guid = 0x24;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Encoding Latin1;

        readonly TcpListener _listener;
        readonly Procedures _procedures = new Procedures();

        static TdsServer()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Latin1 = Encoding.GetEncoding(1252);
        }

        /// <summary>
        /// Starts listening on the port (0 takes a free one).
        /// </summary>
        public TdsServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _ = AcceptAsync();
        }

        /// <summary>
        /// Gets the port listened on.
        /// </summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    for (var request = ReadMessage(stream); request.Data != null; request = ReadMessage(stream))
                    {
                        byte[] reply;
                        try
                        {
                            // SQL batches, attention signals and every other request type get an
                            // error reply here, while SQL Server runs batches and answers an
                            // attention by cancelling the running request.
                            reply = request.Type switch
                            {
                                0x12 => PreloginReply(),
                                0x10 => LoginReply(),
                                0x03 => RpcReply(request.Data),
                                _ => throw new NotSupportedException($"TDS request type 0x{request.Type:X2} is not supported.")
                            };
                        }
                        catch (Exception e) when (e is NotSupportedException || e is KeyNotFoundException)
                        {
                            reply = ErrorReply(e.Message);
                        }
                        WriteMessage(stream, reply);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message; a packet whose status has bit 0x01 ends it. Data is null
        /// when the client has gone.
        /// </summary>
        static (byte Type, byte[] Data) ReadMessage(Stream stream)
        {
            var data = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!ReadExactly(stream, header))
                    return (0, null);
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, payload))
                    return (0, null);
                data.Write(payload);
            }
            while ((header[1] & 0x01) == 0);
            return (header[0], data.ToArray());
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            return stream.ReadAtLeast(buffer, buffer.Length, false) == buffer.Length;
        }

        /// <summary>
        /// Sends a reply as tabular-result packets of at most 4096 bytes.
        /// </summary>
        static void WriteMessage(Stream stream, byte[] data)
        {
            // Replies are cut at 4096 bytes whatever packet size the client asked for in LOGIN7,
            // while SQL Server uses the negotiated size and confirms it in its login reply.
            const int room = 4096 - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += room)
            {
                int length = Math.Min(room, data.Length - offset);
                bool last = offset + length >= data.Length;
                // The SPID bytes of every packet header stay zero, while SQL Server puts the
                // session's process id there.
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(data, offset, length);
            }
            stream.Flush();
        }

        /// <summary>
        /// PRELOGIN: the server version, and encryption not supported.
        /// </summary>
        static byte[] PreloginReply()
        {
            return new byte[]
            {
                0x00, 0, 11, 0, 6,              // VERSION at offset 11, 6 bytes
                0x01, 0, 17, 0, 1,              // ENCRYPTION at offset 17, 1 byte
                0xFF,
                15, 0, 0x07, 0xD0, 0, 0,        // 15.0.2000.0
                0x02                            // ENCRYPT_NOT_SUP
            };
        }

        /// <summary>
        /// LOGIN7: every login is accepted; the reply sets the collation, acknowledges the login and
        /// ends with DONE.
        /// </summary>
        static byte[] LoginReply()
        {
            var reply = new TokenWriter();
            // Only the collation change is sent, while SQL Server also reports the database,
            // language and packet size it settled on, with informational messages.
            reply.Write((byte)0xE3);
            reply.Write((ushort)8);
            reply.Write((byte)7);
            reply.Write((byte)Collation.Length);
            reply.Write(Collation);
            reply.Write((byte)0);

            // SQL Server names itself Microsoft SQL Server in the login acknowledgement, while
            // this stub gives its own name.
            byte[] program = Encoding.Unicode.GetBytes("SqlServerStandIn");
            reply.Write((byte)0xAD);
            reply.Write((ushort)(1 + 4 + 1 + program.Length + 4));
            reply.Write((byte)1);
            reply.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            reply.Write((byte)(program.Length / 2));
            reply.Write(program);
            reply.Write(new byte[] { 15, 0, 0x07, 0xD0 });

            reply.Done(0xFD, 0, 0);
            return reply.ToArray();
        }

        /// <summary>
        /// RPC: runs the named procedure and answers its rows, return status and output parameters.
        /// </summary>
        byte[] RpcReply(byte[] request)
        {
            var reader = new BinaryReader(new MemoryStream(request));
            reader.BaseStream.Position = reader.ReadUInt32();   // skip ALL_HEADERS
            ushort nameLength = reader.ReadUInt16();
            if (nameLength == 0xFFFF)
                throw new NotSupportedException("Procedures are called by name only.");
            string procedure = Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            reader.ReadUInt16();                                 // option flags

            var parameters = new List<Parameter>();
            // Every byte after the procedure name and flags is read as parameters of that one
            // call, while SQL Server also accepts several RPC calls in one message, split by a
            // batch separator.
            while (reader.BaseStream.Position < request.Length)
                parameters.Add(ReadParameter(reader));

            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            parameters.ForEach(p => values[p.Name] = p.Value);
            int returnStatus = _procedures.Run(procedure, values, out DataTable rows);
            Console.WriteLine($"{procedure} returned {returnStatus}");

            var reply = new TokenWriter();
            if (rows != null)
            {
                reply.Write((byte)0x81);
                reply.Write((ushort)rows.Columns.Count);
                foreach (DataColumn column in rows.Columns)
                {
                    reply.Write(0u);
                    reply.Write((ushort)0x0001);                // nullable
                    reply.TypeInfo(TypeOf(column.DataType), SizeOf(column.DataType));
                    reply.BVarChar(column.ColumnName);
                }
                foreach (DataRow row in rows.Rows)
                {
                    reply.Write((byte)0xD1);
                    foreach (DataColumn column in rows.Columns)
                        reply.Value(TypeOf(column.DataType), SizeOf(column.DataType), row[column]);
                }
                reply.Done(0xFF, 0x0010, rows.Rows.Count);
            }

            reply.Write((byte)0x79);
            reply.Write(returnStatus);
            for (int ordinal = 0; ordinal < parameters.Count; ordinal++)
            {
                Parameter parameter = parameters[ordinal];
                if ((parameter.Status & 0x01) == 0)
                    continue;
                reply.Write((byte)0xAC);
                reply.Write((ushort)ordinal);
                reply.BVarChar(parameter.Name);
                reply.Write((byte)0x01);
                reply.Write(0u);
                reply.Write((ushort)0x0001);
                reply.TypeInfo(parameter.Type, parameter.Size);
                reply.Value(parameter.Type, parameter.Size, values[parameter.Name]);
            }
            reply.Done(0xFE, 0, 0);
            return reply.ToArray();
        }

        static Parameter ReadParameter(BinaryReader reader)
        {
            var parameter = new Parameter
            {
                Name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2)),
                Status = reader.ReadByte(),
                Type = reader.ReadByte()
            };
            switch (parameter.Type)
            {
                case NVarChar:
                case VarChar:
                    parameter.Size = reader.ReadUInt16();
                    reader.ReadBytes(Collation.Length);
                    ushort length = reader.ReadUInt16();
                    if (length != 0xFFFF)
                        parameter.Value = (parameter.Type == NVarChar ? Encoding.Unicode : Latin1).GetString(reader.ReadBytes(length));
                    break;
                case IntN:
                    parameter.Size = reader.ReadByte();
                    parameter.Value = reader.ReadByte() switch
                    {
                        0 => null,
                        1 => reader.ReadByte(),
                        2 => reader.ReadInt16(),
                        4 => reader.ReadInt32(),
                        _ => reader.ReadInt64()
                    };
                    break;
                case Guid:
                    parameter.Size = reader.ReadByte();
                    if (reader.ReadByte() != 0)
                        parameter.Value = new System.Guid(reader.ReadBytes(16));
                    break;
                default:
                    throw new NotSupportedException($"Parameter {parameter.Name} has the unsupported TDS type 0x{parameter.Type:X2}.");
            }
            return parameter;
        }

        static byte TypeOf(Type type) => type == typeof(System.Guid) ? Guid : IntN;

        static int SizeOf(Type type) => type == typeof(System.Guid) ? 16 : type == typeof(byte) ? 1 : 4;

        /// <summary>
        /// An ERROR token (severity 16) and a DONE that carries the error flag.
        /// </summary>
        static byte[] ErrorReply(string message)
        {
            var error = new TokenWriter();
            // Each error here has number 50000 and state 1, while SQL Server reports its own
            // errors under their own numbers, such as 2812 for a stored procedure it cannot find.
            error.Write(50000);
            error.Write((byte)1);
            error.Write((byte)16);
            error.Write((ushort)message.Length);
            error.Write(Encoding.Unicode.GetBytes(message));
            error.BVarChar("SqlServerStandIn");
            error.BVarChar("");
            error.Write(0);
            byte[] body = error.ToArray();

            var reply = new TokenWriter();
            reply.Write((byte)0xAA);
            reply.Write((ushort)body.Length);
            reply.Write(body);
            reply.Done(0xFD, 0x0002, 0);
            return reply.ToArray();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            _listener.Stop();
        }

        class Parameter
        {
            public string Name;
            public byte Status;
            public byte Type;
            public int Size;
            public object Value;
        }

        /// <summary>
        /// Little-endian token stream writer.
        /// </summary>
        class TokenWriter : BinaryWriter
        {
            public TokenWriter() : base(new MemoryStream())
            {
            }

            public void BVarChar(string text)
            {
                Write((byte)text.Length);
                Write(Encoding.Unicode.GetBytes(text));
            }

            public void Done(byte token, ushort status, long rowCount)
            {
                Write(token);
                Write(status);
                Write((ushort)0xC1);
                Write(rowCount);
            }

            public void TypeInfo(byte type, int size)
            {
                Write(type);
                if (type == NVarChar || type == VarChar)
                {
                    Write((ushort)size);
                    Write(Collation);
                }
                else
                {
                    Write((byte)size);
                }
            }

            public void Value(byte type, int size, object value)
            {
                if (value == null || value == DBNull.Value)
                {
                    if (type == NVarChar || type == VarChar)
                        Write((ushort)0xFFFF);
                    else
                        Write((byte)0);
                    return;
                }
                switch (type)
                {
                    case NVarChar:
                    case VarChar:
                        byte[] text = (type == NVarChar ? Encoding.Unicode : Latin1).GetBytes((string)value);
                        Write((ushort)text.Length);
                        Write(text);
                        break;
                    case Guid:
                        Write((byte)16);
                        Write(((System.Guid)value).ToByteArray());
                        break;
                    default:
                        Write((byte)size);
                        long number = Convert.ToInt64(value);
                        Write(BitConverter.GetBytes(number), 0, size);
                        break;
                }
            }

            public byte[] ToArray() => ((MemoryStream)BaseStream).ToArray();
        }
    }
}
