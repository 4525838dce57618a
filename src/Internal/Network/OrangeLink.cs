using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CaldaNix.Internal.Network
{
    /// <summary>
    /// Sends one request to the sign-in server over TCP on a background task, so the frame is
    /// never blocked; the coroutine that made it polls IsDone. On the wire each message is its
    /// length, a big-endian int, then its bytes. Requests share one connection and go over it one
    /// at a time, unless one asks for a connection of its own.
    /// </summary>
    internal class OrangeLink
    {
        private static readonly object sharedLock = new object();
        private static string serverAddress;
        private static TcpClient sharedClient;

        private volatile bool isDone;

        public OrangeLink(byte[] bytes)
            : this(bytes, false, false)
        {
        }

        /// <param name="noAnswer">The request is sent and no answer is awaited.</param>
        /// <param name="ownConnection">The request goes on a connection of its own, which is closed
        /// after the answer.</param>
        public OrangeLink(byte[] bytes, bool noAnswer, bool ownConnection)
        {
            Task.Run(() => Send(bytes, noAnswer, ownConnection));
        }

        public bool IsDone
        {
            get { return isDone; }
        }

        /// <summary>
        /// The answer; null when none is awaited or the request failed.
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// Null on success.
        /// </summary>
        public string Error { get; private set; }

        public static void Init(string address)
        {
            serverAddress = address;
        }

        /// <summary>
        /// Closes the shared connection. The next request opens a new one.
        /// </summary>
        public static void Close()
        {
            TcpClient client = Interlocked.Exchange(ref sharedClient, null);
            if (client != null)
                client.Close();
        }

        internal static void WriteFrame(Stream stream, byte[] bytes)
        {
            byte[] frame = new byte[4 + bytes.Length];
            for (int i = 0; i < 4; i++)
                frame[i] = (byte)(bytes.Length >> (24 - i * 8));
            Buffer.BlockCopy(bytes, 0, frame, 4, bytes.Length);
            stream.Write(frame, 0, frame.Length);
        }

        internal static byte[] ReadFrame(Stream stream)
        {
            byte[] length = ReadExactly(stream, 4);
            return ReadExactly(stream, length[0] << 24 | length[1] << 16 | length[2] << 8 | length[3]);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(bytes, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException("The server closed the connection.");
            }
            return bytes;
        }

        private static TcpClient Connect()
        {
            int colon = serverAddress.LastIndexOf(':');
            return new TcpClient(serverAddress.Substring(0, colon), int.Parse(serverAddress.Substring(colon + 1)));
        }

        private void Send(byte[] bytes, bool noAnswer, bool ownConnection)
        {
            TcpClient client = null;
            try
            {
                if (ownConnection)
                {
                    using (client = Connect())
                        Bytes = Exchange(client.GetStream(), bytes, noAnswer);
                }
                else
                {
                    lock (sharedLock)
                    {
                        client = sharedClient ?? (sharedClient = Connect());
                        Bytes = Exchange(client.GetStream(), bytes, noAnswer);
                    }
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
                // A broken shared connection is dropped, so the next request opens a new one.
                if (client != null && Interlocked.CompareExchange(ref sharedClient, null, client) == client)
                    client.Close();
            }
            isDone = true;
        }

        private static byte[] Exchange(Stream stream, byte[] bytes, bool noAnswer)
        {
            WriteFrame(stream, bytes);
            return noAnswer ? null : ReadFrame(stream);
        }
    }
}
