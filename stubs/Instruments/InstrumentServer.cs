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
    /// Messages to one instrument are carried out one at a time.
    /// </summary>
    public sealed class InstrumentServer : IDisposable
    {
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> clients = new List<TcpClient>();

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

                new Thread(() => Serve(client, device)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client, ScpiDevice device)
        {
            try
            {
                var stream = new BufferedStream(client.GetStream());
                string text;
                byte[] block;
                while (ReadMessage(stream, out text, out block))
                {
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
    }
}
