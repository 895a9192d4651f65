// Stand-in for the instruments the program drives over SCPI: the console program that serves
// them, each on the port its command line gives.
using System;
using System.Globalization;
using System.Threading;

namespace Instruments
{
    public static class Program
    {
        private const string Usage = "Instruments [--sg port] [--sa port] [--awg port] [--env port]\n"
            + "Serves a signal generator, a signal analyzer (joined to the generator), an arbitrary waveform\n"
            + "generator and an envelope generator over SCPI on 127.0.0.1; port 0 takes a free port.";

        public static int Main(string[] args)
        {
            var generator = new SignalGeneratorDevice();
            var devices = new[]
            {
                Tuple.Create("--sg", "signal generator", (ScpiDevice)generator),
                Tuple.Create("--sa", "signal analyzer", (ScpiDevice)new SignalAnalyzerDevice(generator)),
                Tuple.Create("--awg", "arbitrary waveform generator", (ScpiDevice)new WaveformGeneratorDevice("AWG")),
                Tuple.Create("--env", "envelope generator", (ScpiDevice)new WaveformGeneratorDevice("ENVELOPE")),
            };
            using (var server = new InstrumentServer())
            {
                int served = 0;
                for (int i = 0; i < args.Length; i++)
                {
                    var device = Array.Find(devices, x => x.Item1 == args[i]);
                    int port;
                    if (device == null || i + 1 >= args.Length || !int.TryParse(args[++i], NumberStyles.None, CultureInfo.InvariantCulture, out port))
                    {
                        Console.Error.WriteLine(Usage);
                        return 1;
                    }

                    Console.WriteLine("{0}: {1}", device.Item2, server.Add(device.Item3, port));
                    served++;
                }

                if (served == 0)
                {
                    Console.Error.WriteLine(Usage);
                    return 1;
                }

                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.WriteLine("Ctrl+C stops.");
                stop.WaitOne();
            }

            return 0;
        }
    }
}
