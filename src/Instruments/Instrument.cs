using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SignalStudio
{
    /// <summary>
    /// The common driver: SCPI over a TCP socket. The address is a socket resource string,
    /// "TCPIP0::&lt;host&gt;::&lt;port&gt;::SOCKET". The session opens on the first command and opens
    /// again after Close or a timeout. Replies end with a newline; binary replies are IEEE 488.2
    /// definite-length blocks ("#" digit count, length, bytes).
    /// </summary>
    public class Instrument : IDisposable
    {
        private TcpClient client;
        private Stream stream;
        private int timeoutInMS = 10000;
        private bool unconfirmed;
        private string address;

        public Instrument()
        {
            HardwareResource = new HardwareResource();
            Log = new Log();
        }

        public Instrument(string address)
            : this()
        {
            Address = address;
        }

        /// <summary>
        /// Changing it closes an open session; the next command opens one at the new address.
        /// </summary>
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                if (value != address)
                {
                    Close();
                    address = value;
                }
            }
        }

        /// <summary>
        /// What *IDN? and *OPT? told at the last UpdateConnection.
        /// </summary>
        public HardwareResource HardwareResource { get; private set; }

        public Log Log { get; set; }

        /// <summary>
        /// How long a reply may take, in milliseconds.
        /// </summary>
        public int TimeoutInMS
        {
            get
            {
                return timeoutInMS;
            }
            set
            {
                timeoutInMS = value;
                if (client != null)
                {
                    client.ReceiveTimeout = value;
                    client.SendTimeout = value;
                }
            }
        }

        /// <summary>
        /// Starts the interactive I/O tool (a host program, path from the settings) on an
        /// address.
        /// </summary>
        public static void StartInteractiveIO(string address)
        {
            Process.Start(new ProcessStartInfo(Properties.Settings.Default.InteractiveIOPath, "\"" + address + "\"")
            {
                UseShellExecute = false
            });
        }

        public void Send(string command)
        {
            Write(Encoding.ASCII.GetBytes(command + "\n"));
        }

        /// <summary>
        /// Sends a command with a number formatted for SCPI (invariant culture, round-trip).
        /// </summary>
        public void SendNumber(string command, double value)
        {
            Send(command + " " + value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The reply line without its line end.
        /// </summary>
        public string Query(string command)
        {
            Send(command);
            return ReadLine(command);
        }

        /// <summary>
        /// A numeric reply; an empty one throws with the error queue's text.
        /// </summary>
        public double QueryNumber(string command)
        {
            var reply = Query(command);
            if (reply.Trim().Length == 0)
            {
                throw new InvalidInstrumentException(string.Format("No value for {0}: {1}", command, CheckErrorQueue()));
            }

            return double.Parse(reply, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public byte[] QueryBlock(string command)
        {
            return QueryBlock(command, 0);
        }

        /// <summary>
        /// Reads a definite-length block reply; timeout in milliseconds, 0 or less keeps
        /// TimeoutInMS. A reply that is not a block throws with the error queue's text.
        /// </summary>
        public byte[] QueryBlock(string command, int timeout)
        {
            Send(command);
            int saved = TimeoutInMS;
            if (timeout > 0)
            {
                TimeoutInMS = timeout;
            }

            try
            {
                int first = ReadByte(command);
                if (first != '#')
                {
                    var reply = first == '\n' ? string.Empty : (char)first + ReadLine(command);
                    throw new InvalidInstrumentException(string.Format("No data block for {0} (reply '{1}'): {2}", command, reply, CheckErrorQueue()));
                }

                int digits = ReadByte(command) - '0';
                var length = int.Parse(Encoding.ASCII.GetString(ReadExactly(digits, command)), CultureInfo.InvariantCulture);
                var data = ReadExactly(length, command);
                ReadLine(command);
                return data;
            }
            finally
            {
                TimeoutInMS = saved;
            }
        }

        /// <summary>
        /// Reads the error queue until it is empty: the errors, one a line, or "" when there were
        /// none.
        /// </summary>
        public string CheckErrorQueue()
        {
            var errors = new StringBuilder();
            for (int i = 0; i < 100; i++)
            {
                var error = Query(":SYSTem:ERRor?");
                if (error.Length == 0 || error.StartsWith("+0,") || error.StartsWith("0,"))
                {
                    break;
                }

                errors.Append(errors.Length > 0 ? "\n" : string.Empty).Append(error);
            }

            return errors.ToString();
        }

        /// <summary>
        /// Closes the session; commands sent since the last reply are completed first (*OPC?), so
        /// that a session opened next finds them done.
        /// </summary>
        public void Close()
        {
            if (unconfirmed && stream != null)
            {
                try
                {
                    Query("*OPC?");
                }
                catch (InvalidInstrumentException)
                {
                }
            }

            Drop();
        }

        public void Dispose()
        {
            Close();
        }

        private void Drop()
        {
            stream?.Dispose();
            client?.Close();
            stream = null;
            client = null;
            unconfirmed = false;
        }

        /// <summary>
        /// HardwareResource, asking the instrument first when it has not answered yet.
        /// </summary>
        protected HardwareResource Identified()
        {
            if (!HardwareResource.Connected)
            {
                HardwareResource.UpdateConnection(this);
            }

            return HardwareResource;
        }

        protected static string OnOff(bool value) => value ? "ON" : "OFF";

        /// <summary>
        /// Sends a command whose last argument is a definite-length block.
        /// </summary>
        protected void SendBlock(string command, byte[] data)
        {
            var length = data.Length.ToString(CultureInfo.InvariantCulture);
            var head = Encoding.ASCII.GetBytes(command + "#" + length.Length + length);
            var message = new byte[head.Length + data.Length + 1];
            head.CopyTo(message, 0);
            data.CopyTo(message, head.Length);
            message[message.Length - 1] = (byte)'\n';
            Write(message);
        }

        private void Write(byte[] bytes)
        {
            try
            {
                Open().Write(bytes, 0, bytes.Length);
                unconfirmed = true;
            }
            catch (IOException ex)
            {
                Drop();
                throw new InvalidInstrumentException(string.Format("Sending to {0} failed: {1}", Address, ex.Message));
            }
        }

        private Stream Open()
        {
            if (stream != null)
            {
                return stream;
            }

            var parts = (Address ?? string.Empty).Split(new[] { "::" }, StringSplitOptions.None);
            int port;
            if (parts.Length != 4 || !parts[0].StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase)
                || !parts[3].Equals("SOCKET", StringComparison.OrdinalIgnoreCase)
                || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                throw new InvalidInstrumentException(string.Format("'{0}' is not a TCPIP0::<host>::<port>::SOCKET address.", Address));
            }

            try
            {
                client = new TcpClient { NoDelay = true, ReceiveTimeout = timeoutInMS, SendTimeout = timeoutInMS };
                client.Connect(parts[1], port);
            }
            catch (SocketException ex)
            {
                Drop();
                throw new InvalidInstrumentException(string.Format("Cannot connect to {0}: {1}", Address, ex.Message));
            }

            stream = new BufferedStream(client.GetStream());
            return stream;
        }

        private int ReadByte(string command)
        {
            try
            {
                int b = Open().ReadByte();
                if (b < 0)
                {
                    throw new IOException("the instrument closed the session");
                }

                return b;
            }
            catch (IOException ex)
            {
                Drop();
                throw new InvalidInstrumentException(string.Format("No reply from {0} to {1} within {2} ms ({3}).", Address, command, TimeoutInMS, ex.Message));
            }
        }

        private byte[] ReadExactly(int count, string command)
        {
            var data = new byte[count];
            int done = 0;
            try
            {
                for (int read = 1; done < count && read > 0; done += read)
                {
                    read = Open().Read(data, done, count - done);
                }
            }
            catch (IOException)
            {
            }

            if (done < count)
            {
                Drop();
                throw new InvalidInstrumentException(string.Format("The block from {0} for {1} ended after {2} of {3} bytes.", Address, command, done, count));
            }

            return data;
        }

        private string ReadLine(string command)
        {
            var line = new StringBuilder();
            for (int b = ReadByte(command); b != '\n'; b = ReadByte(command))
            {
                line.Append((char)b);
            }

            unconfirmed = false;
            return line.ToString().TrimEnd('\r');
        }
    }

    /// <summary>
    /// An instrument that cannot be reached, does not answer, or lacks what the program needs.
    /// </summary>
    public class InvalidInstrumentException : Exception
    {
        public InvalidInstrumentException(string m)
            : base(m)
        {
        }
    }
}
