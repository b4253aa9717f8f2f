// Stand-in for a MongoDB server, for SimpleDBH.GridFS's connection check: it stores nothing.
// It listens on 127.0.0.1 on the port given on the command line and reads the wire protocol that
// MongoDB.Driver 2.30 sends: the isMaster/hello handshake over OP_QUERY, answered with OP_REPLY, then
// OP_MSG commands hello/isMaster, ping and buildInfo, answered with OP_MSG. Any other command gets
// ok: 0 with code 59 (CommandNotFound).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    internal static class Program
    {
        private const int OpReply = 1;
        private const int OpQuery = 2004;
        private const int OpMsg = 2013;
        private static int lastRequestId;
        private static int lastConnectionId;

        private static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                int connectionId = Interlocked.Increment(ref lastConnectionId);
                new Thread(() => Serve(client, connectionId)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, int connectionId)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                BinaryReader reader = new BinaryReader(stream);
                try
                {
                    while (true)
                    {
                        int length = reader.ReadInt32();
                        int requestId = reader.ReadInt32();
                        reader.ReadInt32(); // responseTo
                        int opCode = reader.ReadInt32();
                        byte[] body = reader.ReadBytes(length - 16);
                        if (body.Length < length - 16) return;

                        byte[] message;
                        if (opCode == OpQuery)
                        {
                            // flags, fullCollectionName, numberToSkip, numberToReturn, query
                            int offset = Array.IndexOf(body, (byte)0, 4) + 1 + 8;
                            // responseFlags, cursorID, startingFrom, numberReturned = 1
                            byte[] replyPrefix = new byte[20];
                            replyPrefix[16] = 1;
                            message = Frame(OpReply, requestId, replyPrefix, Answer(ReadDocument(body, offset), connectionId));
                        }
                        else if (opCode == OpMsg)
                        {
                            // flagBits, then one section of kind 0 holding the reply
                            message = Frame(OpMsg, requestId, new byte[5], Answer(ReadMessageBody(body), connectionId));
                        }
                        else
                        {
                            return;
                        }
                        stream.Write(message, 0, message.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static BsonDocument ReadMessageBody(byte[] body)
        {
            // The checksum flag is used only to find where the sections end. Unlike a real server,
            // which rejects a message whose CRC-32C does not match, this code never verifies the
            // checksum, and its replies never carry one.
            bool checksumPresent = (BitConverter.ToInt32(body, 0) & 1) != 0;
            int end = body.Length - (checksumPresent ? 4 : 0);
            BsonDocument command = new BsonDocument();
            for (int offset = 4; offset < end;)
            {
                byte kind = body[offset++];
                // kind 0 is the command document; kind 1 (a document sequence) starts with its own size
                if (kind == 0) command = ReadDocument(body, offset);
                offset += BitConverter.ToInt32(body, offset);
            }
            return command;
        }

        private static BsonDocument ReadDocument(byte[] body, int offset)
        {
            byte[] bytes = new byte[BitConverter.ToInt32(body, offset)];
            Array.Copy(body, offset, bytes, 0, bytes.Length);
            return BsonSerializer.Deserialize<BsonDocument>(bytes);
        }

        private static BsonDocument Answer(BsonDocument command, int connectionId)
        {
            // Whatever is asked, buildInfo always reports 6.0.0 and hello always claims a writable
            // primary with wire versions 0 to 17. A real server reports its own version, role and
            // wire range.
            string name = command.ElementCount > 0 ? command.GetElement(0).Name : string.Empty;
            switch (name.ToLowerInvariant())
            {
                case "hello":
                case "ismaster":
                    return new BsonDocument
                    {
                        { "helloOk", true },
                        { "ismaster", true },
                        { "isWritablePrimary", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 },
                        { "maxMessageSizeBytes", 48000000 },
                        { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow },
                        { "logicalSessionTimeoutMinutes", 30 },
                        { "connectionId", connectionId },
                        { "minWireVersion", 0 },
                        { "maxWireVersion", 17 },
                        { "readOnly", false },
                        { "ok", 1.0 }
                    };
                case "ping":
                    return new BsonDocument("ok", 1.0);
                case "buildinfo":
                    return new BsonDocument
                    {
                        { "version", "6.0.0" },
                        { "versionArray", new BsonArray { 6, 0, 0, 0 } },
                        { "ok", 1.0 }
                    };
                default:
                    return new BsonDocument
                    {
                        { "ok", 0.0 },
                        { "errmsg", "no such command: '" + name + "'" },
                        { "code", 59 },
                        { "codeName", "CommandNotFound" }
                    };
            }
        }

        private static byte[] Frame(int opCode, int responseTo, byte[] prefix, BsonDocument document)
        {
            byte[] bson = document.ToBson();
            using (MemoryStream message = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(message))
            {
                writer.Write(16 + prefix.Length + bson.Length);
                writer.Write(Interlocked.Increment(ref lastRequestId));
                writer.Write(responseTo);
                writer.Write(opCode);
                writer.Write(prefix);
                writer.Write(bson);
                writer.Flush();
                return message.ToArray();
            }
        }
    }
}
