// Stand-in for SQL Server: no SQL Server can be had on these machines. It speaks just enough TDS
// for a client's login on a loopback port and accepts the one login it was started with.
// Usage: TdsServer.exe <port> <login> <password>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TdsServer
{
    public static class Program
    {
        const byte PreLogin = 0x12, Login7 = 0x10, TabularResult = 0x04;

        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("TDS stand-in listening on 127.0.0.1,{0}", args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, args[1], args[2])) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client, string login, string password)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] body;
                    while ((body = ReadMessage(stream, out type)) != null)
                    {
                        if (type == PreLogin)
                        {
                            // VERSION, ENCRYPTION = not supported, INSTOPT = ok, MARS = off.
                            byte[] options = { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF };
                            var reply = new MemoryStream();
                            reply.Write(options, 0, options.Length);
                            reply.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 }, 0, 9);
                            WriteMessage(stream, reply.ToArray());
                        }
                        else if (type == Login7)
                        {
                            string user = ReadLoginString(body, 40, false);
                            string secret = ReadLoginString(body, 44, true);
                            // Only the login and password given on the command line are accepted,
                            // compared exactly. SQL Server checks against its own logins and also
                            // offers Windows authentication.
                            bool accepted = user == login && secret == password;
                            Console.WriteLine("login '{0}': {1}", user, accepted ? "accepted" : "refused");
                            WriteMessage(stream, accepted ? LoginAck() : LoginFailed(user));
                        }
                        else
                        {
                            // Every other message, such as an SQL batch, gets an empty DONE with
                            // no rows or errors. SQL Server would run the batch and return its
                            // results.
                            WriteMessage(stream, Done(0));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            byte status = 0;
            while ((status & 0x01) == 0)
            {
                byte[] header = ReadExactly(stream, 8);
                if (header == null)
                {
                    return null;
                }

                type = header[0];
                status = header[1];
                byte[] data = ReadExactly(stream, ((header[2] << 8) | header[3]) - 8);
                message.Write(data, 0, data.Length);
            }

            return message.ToArray();
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                {
                    return null;
                }
            }

            return buffer;
        }

        static void WriteMessage(Stream stream, byte[] body)
        {
            int length = body.Length + 8;
            // Each reply goes out as one packet with end-of-message set, whatever its size. SQL
            // Server splits replies at the negotiated packet size.
            stream.Write(new byte[] { TabularResult, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
            stream.Write(body, 0, body.Length);
        }

        // LOGIN7 holds an offset and a length in characters for each UTF-16 string; the password's
        // bytes are stored XORed with 0xA5 and with their nibbles swapped.
        static string ReadLoginString(byte[] login, int position, bool isPassword)
        {
            int offset = BitConverter.ToUInt16(login, position);
            var bytes = new byte[BitConverter.ToUInt16(login, position + 2) * 2];
            Array.Copy(login, offset, bytes, 0, bytes.Length);
            for (int i = 0; isPassword && i < bytes.Length; i++)
            {
                int b = bytes[i] ^ 0xA5;
                bytes[i] = (byte)((b << 4) | (b >> 4));
            }

            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// A successful login gets only LOGINACK and DONE. SQL Server also sends environment-change
        /// tokens, such as the database and packet size, ahead of LOGINACK.
        /// </summary>
        static byte[] LoginAck()
        {
            byte[] name = Encoding.Unicode.GetBytes("TdsServer");
            var token = new MemoryStream();
            var writer = new BinaryWriter(token);
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            writer.Write((byte)(name.Length / 2));
            writer.Write(name);
            writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            writer.Write(Done(0));
            return token.ToArray();
        }

        static byte[] LoginFailed(string user)
        {
            byte[] text = Encoding.Unicode.GetBytes(string.Format("Login failed for user '{0}'.", user));
            byte[] server = Encoding.Unicode.GetBytes("TdsServer");
            var token = new MemoryStream();
            var writer = new BinaryWriter(token);
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
            writer.Write(18456);
            writer.Write((byte)1);
            writer.Write((byte)14);
            writer.Write((ushort)(text.Length / 2));
            writer.Write(text);
            writer.Write((byte)(server.Length / 2));
            writer.Write(server);
            writer.Write((byte)0);
            writer.Write(1);
            writer.Write(Done(0x0002));
            return token.ToArray();
        }

        static byte[] Done(ushort status)
        {
            var done = new byte[13];
            done[0] = 0xFD;
            BitConverter.GetBytes(status).CopyTo(done, 1);
            return done;
        }
    }
}
