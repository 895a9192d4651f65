// Stand-in for the instruments the program drives over SCPI: the TCP side. Each instrument
// listens on its own loopback port; messages end with a newline, and an argument may be an
// IEEE 488.2 definite-length block ("#" digit count, length, bytes), which may hold any byte.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Instruments
{
    /// <summary>
    /// Serves instruments over TCP on 127.0.0.1, one port each, any number of sessions each.
    /// Messages to one instrument are carried out one at a time, and in the order they were
    /// sent: a session waits until those opened before it have carried out what they received,
    /// as commands sent just before their session closed.
    /// </summary>
    public sealed class InstrumentServer : IDisposable
    {
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly List<Session> sessions = new List<Session>();

        /// <summary>
        /// Starts serving the instrument on the port (0 takes a free one); returns the address the
        /// drivers use, "TCPIP0::host::port::SOCKET".
        /// </summary>
        public string Add(ScpiDevice device, int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (listeners)
            {
                listeners.Add(listener);
            }

            new Thread(() => Accept(listener, device)) { IsBackground = true }.Start();
            var endPoint = (IPEndPoint)listener.LocalEndpoint;
            return "TCPIP0::" + endPoint.Address + "::" + endPoint.Port + "::SOCKET";
        }

        public void Dispose()
        {
            lock (listeners)
            {
                listeners.ForEach(x => x.Stop());
                listeners.Clear();
            }

            lock (clients)
            {
                clients.ForEach(x => x.Close());
                clients.Clear();
            }
        }

        private void Accept(TcpListener listener, ScpiDevice device)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                lock (clients)
                {
                    clients.Add(client);
                }

                // Sessions are listed in the order they were accepted, before any is served.
                var session = new Session(client, device);
                List<Session> older;
                lock (sessions)
                {
                    older = sessions.FindAll(x => x.Device == device);
                    sessions.Add(session);
                }

                new Thread(() => Serve(session, older)) { IsBackground = true }.Start();
            }
        }

        private void Serve(Session session, List<Session> older)
        {
            var client = session.Client;
            var device = session.Device;
            try
            {
                var stream = new BufferedStream(session);
                string text;
                byte[] block;
                while (ReadMessage(stream, out text, out block))
                {
                    SpinWait.SpinUntil(() => older.TrueForAll(x => x.Idle), 1000);
                    byte[] reply;
                    lock (device)
                    {
                        reply = device.Execute(text, block);
                    }

                    if (reply != null)
                    {
                        stream.Write(reply, 0, reply.Length);
                        stream.WriteByte((byte)'\n');
                        stream.Flush();
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException || ex is FormatException)
            {
            }
            finally
            {
                lock (clients)
                {
                    clients.Remove(client);
                }

                lock (sessions)
                {
                    sessions.Remove(session);
                }

                session.Ended = true;
                client.Close();
            }
        }

        /// <summary>
        /// Reads one message; the block, if any, is taken out of the text. False at the end of
        /// the session.
        /// </summary>
        private static bool ReadMessage(Stream stream, out string text, out byte[] block)
        {
            var bytes = new List<byte>();
            bool quoted = false;
            text = null;
            block = null;
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return false;
                }

                quoted ^= b == '"';
                if (!quoted && b == '\n')
                {
                    text = Encoding.ASCII.GetString(bytes.ToArray());
                    return true;
                }

                if (!quoted && b == '#' && block == null)
                {
                    var digits = Encoding.ASCII.GetString(ReadExactly(stream, 1));
                    var length = Encoding.ASCII.GetString(ReadExactly(stream, int.Parse(digits)));
                    block = ReadExactly(stream, int.Parse(length));
                    continue;
                }

                bytes.Add((byte)b);
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            for (int done = 0, read; done < count; done += read)
            {
                read = stream.Read(data, done, count - done);
                if (read <= 0)
                {
                    throw new IOException("The session ended inside a block.");
                }
            }

            return data;
        }
    
        /// <summary>
        /// The network side of a session: Idle while it waits for bytes that have not come, or
        /// once it has ended.
        /// </summary>
        private sealed class Session : Stream
        {
            private readonly Stream stream;
            private volatile bool reading;

            public Session(TcpClient client, ScpiDevice device)
            {
                Client = client;
                stream = client.GetStream();
                Device = device;
            }

            public TcpClient Client { get; private set; }

            public ScpiDevice Device { get; private set; }

            public volatile bool Ended;

            public bool Idle
            {
                get
                {
                    try
                    {
                        return Ended || reading && Client.Available == 0;
                    }
                    catch (ObjectDisposedException)
                    {
                        return true;
                    }
                }
            }

            public override bool CanRead => true;

            public override bool CanSeek => false;

            public override bool CanWrite => true;

            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                reading = true;
                try
                {
                    return stream.Read(buffer, offset, count);
                }
                finally
                {
                    reading = false;
                }
            }

            public override void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);

            public override void Flush() => stream.Flush();

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
