// Stand-in for the interactive I/O tool, the host program that a hardware screen's Interactive IO
// item starts on an instrument's address: it sends the commands read from its input, one a line,
// through the program's own driver, and prints each query's answer or the session's error text.
using System;
using SignalStudio;

namespace InteractiveIO
{
    public static class Program
    {
        private const string Usage = "InteractiveIO TCPIP0::<host>::<port>::SOCKET\n"
            + "Sends the commands read from the input, one a line, and prints the answer of each query;\n"
            + "an empty line or the end of the input ends it.";

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using (var instrument = new Instrument(args[0]))
            {
                try
                {
                    // Opens the session, so that a wrong address fails before any command is read.
                    instrument.Query("*OPC?");
                }
                catch (InvalidInstrumentException ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    return 1;
                }

                string line;
                while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                {
                    try
                    {
                        if (line.Trim().Split(' ')[0].Contains("?"))
                        {
                            Console.WriteLine(instrument.Query(line));
                        }
                        else
                        {
                            instrument.Send(line);
                        }
                    }
                    catch (InvalidInstrumentException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }

            return 0;
        }
    }
}
