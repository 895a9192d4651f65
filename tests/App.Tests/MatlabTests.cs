/*
 * Tests MatlabService against the AutomationServer assembly: starting a session, running commands,
 * and moving variables in and out of the base workspace. The Start helper makes sure that assembly
 * is loaded before MatlabService.Start is called, and it checks that Start returns the same
 * service. ListLog records log lines so a test can read the warnings. The last test runs
 * StartProbe in a separate AppDomain, to see how Start behaves when that assembly is not loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatlabStandIn;
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    public class MatlabTests
    {
        /// <summary>
        /// Keeps every log line as "level: message" so tests can compare whole messages.
        /// </summary>
        private sealed class ListLog : LogBase
        {
            public readonly List<string> Messages = new List<string>();

            protected override void Write(string level, string message) => Messages.Add(level + ": " + message);
        }

        /// <summary>
        /// Starts MATLAB in a domain that has not loaded the stand-in's assembly.
        /// </summary>
        public sealed class StartProbe : MarshalByRefObject
        {
            public string Start()
            {
                var log = new ListLog();
                var matlab = new MatlabService { Log = log }.Start();
                // Looks for an assembly named Matlab among those loaded in the calling domain.
                var standInLoaded = AppDomain.CurrentDomain.GetAssemblies().Any(x => x.GetName().Name == "Matlab");
                return string.Join("|", log.Messages) + " started=" + matlab.Started + " stand-in=" + standInLoaded;
            }
        }

        private static MatlabService Start()
        {
            // The stand-in is found among the loaded assemblies, as after /load.
            Assert.NotNull(typeof(AutomationServer).Assembly);
            var matlab = new MatlabService { Log = new ListLog() };
            Assert.Same(matlab, matlab.Start());
            Assert.True(matlab.Started);
            return matlab;
        }

        private static Complex[] Samples(int n)
        {
            // A fixed seed makes each call return the same samples, so put and get can be
            // compared.
            var random = new Random(7);
            return Enumerable.Range(0, n).Select(i => new Complex(random.NextDouble() - 0.5, random.NextDouble() - 0.5)).ToArray();
        }

        [Fact]
        public void ExecuteRunsOneLineOrAScriptOfSeveralLines()
        {
            var matlab = Start();
            matlab.PutCharArray("s", "base", "abc");

            // A command without a semicolon returns the variable's display text.
            Assert.Equal("\ns =\n\n    'abc'\n\n", matlab.Execute("s"));
            Assert.Equal("", matlab.Execute("n = size(s);"));

            // In a script joined with CRLF, only the unsuppressed line produces output.
            var output = matlab.Execute("a = class(s);\r\nb = isreal(s)");

            Assert.Equal("\nb =\n\n    1\n\n", output);
            // Names come back in alphabetical order, and include variables made by earlier Execute
            // calls.
            Assert.Equal(new[] { "a", "b", "n", "s" }, matlab.GetVariableNames());
            Assert.Equal("char", matlab.GetCharArray("a", "base"));
        }

        [Theory]
        [InlineData("y = size(nothing)", "Undefined function or variable 'nothing'.")]
        [InlineData("y = nosuch(s)", "Undefined function or variable 'nosuch'.")]
        [InlineData("y = size(s", "Error: Invalid expression.")]
        [InlineData("y = size(s);\ny = pwd(s)", "Error using pwd\nWrong number of input arguments.")]
        [InlineData("y = nothing\ny = size(s);", "Undefined function or variable 'nothing'.")]
        public void ExecuteRaisesOutputThatReportsAnError(string command, string error)
        {
            var matlab = Start();
            matlab.PutCharArray("s", "base", "abc");

            // Failures surface as a plain Exception that carries a fixed prefix and the error
            // text. In a script, the first failing line ends it, whichever line that is.
            var ex = Assert.Throws<Exception>(() => matlab.Execute(command));

            Assert.StartsWith("Failed to execute the matlab user script file in matlab: ", ex.Message);
            Assert.EndsWith(error, ex.Message);
        }

        [Fact]
        public void AMatrixComesBackInColumnMajorOrder()
        {
            var matlab = Start();
            // An empty imaginary array makes the matrix real.
            matlab.PutFullMatrix("m", "base", new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }, new double[0]);

            Assert.Equal(Tuple.Create(2L, 3L), matlab.SizeOfMatrix("m"));
            Assert.False(matlab.IsComplex("m"));
            // Column-major order gives (1,4), (2,5), (3,6) for a 2×3 matrix.
            Assert.Equal(new double[] { 1, 4, 2, 5, 3, 6 }, matlab.GetDoubleArray("m"));
            Array pr = new double[2, 3], pi = new double[2, 3];
            matlab.GetFullMatrix("m", "base", ref pr, ref pi);
            // GetFullMatrix fills the .NET array by row and column, so [1,2] holds 6.
            Assert.Equal(6.0, pr.GetValue(1, 2));
        }

        [Fact]
        public void AComplexArrayPutIsAComplexColumnThatComesBack()
        {
            var matlab = Start();
            var data = Samples(64);

            // The array becomes a 64×1 complex column, as the size check shows.
            matlab.PutComplexArray("iq", data);

            Assert.True(matlab.IsComplex("iq"));
            Assert.Equal(Tuple.Create(64L, 1L), matlab.SizeOfMatrix("iq"));
            Assert.Equal(data, matlab.GetComplexArray("iq"));
        }

        [Fact]
        public void DoubleAndByteArraysAreToldApartByTheirClass()
        {
            var matlab = Start();
            matlab.PutWorkspaceData("d", "base", new[] { 1.0, 0.0, 3.0 });
            matlab.PutWorkspaceData("b", "base", new byte[] { 1, 0, 3 });

            // The same values, stored as double or as byte, are told apart by their class.
            Assert.True(matlab.IsFloat("d"));
            Assert.False(matlab.IsByte("d"));
            Assert.Equal(new[] { 1.0, 0.0, 3.0 }, matlab.GetDoubleArray("d"));
            Assert.True(matlab.IsByte("b"));
            Assert.False(matlab.IsFloat("b"));
            Assert.Equal(new byte[] { 1, 0, 3 }, matlab.GetByteArray("b"));
        }

        [Fact]
        public void InvokeGivesTheWorkingFolderAndLeavesNoVariableBehind()
        {
            var matlab = Start();

            // Invoke returns the working folder and creates no workspace variable.
            Assert.Equal(Environment.CurrentDirectory, matlab.Invoke("pwd"));
            Assert.Empty(matlab.GetVariableNames());
        }

        [Fact]
        public void QuitEndsTheSessionAndAStartAfterItBeginsAFreshOne()
        {
            var matlab = Start();
            matlab.PutCharArray("s", "base", "abc");

            // After Quit, Execute returns an empty string rather than throwing, and the workspace
            // is empty.
            matlab.Quit();

            Assert.False(matlab.Started);
            Assert.Equal("", matlab.Execute("s"));
            Assert.Empty(matlab.GetVariableNames());
            // Starting again opens a new session, in which the earlier "s" no longer exists.
            Assert.True(matlab.Start().Started);
            Assert.Empty(matlab.GetVariableNames());
        }

        [Fact]
        public void MatlabVariableReaderReadsAVariableIntoAWaveformAtItsSampleRate()
        {
            var matlab = Start();
            var data = Samples(100);
            matlab.PutComplexArray("sig", data);

            // Go returns the reader itself. The waveform takes the samples, zeroed markers and the
            // sample rate given.
            var output = new MatlabVariableReader(matlab, "sig", 2e6).Go().Output;

            Assert.Equal(data, output.IQArray());
            Assert.Equal(new byte[100], output.MarkerArray());
            Assert.Equal(2e6, output.SampleRate);
        }

        [Fact]
        public void WithoutTheStandInStartWarnsAndStaysStopped()
        {
            // The new domain reuses the current setup so it can load the test assembly, without
            // having loaded AutomationServer.
            var domain = AppDomain.CreateDomain("without the stand-in", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // This creates StartProbe inside the new domain and returns a proxy to it.
                var probe = (StartProbe)domain.CreateInstanceAndUnwrap(typeof(StartProbe).Assembly.FullName, typeof(StartProbe).FullName);

                // Start logs a warning and leaves Started false, and the Matlab assembly is still
                // not loaded afterwards.
                Assert.Equal("Warning: MATLAB is not started. started=False stand-in=False", probe.Start());
            }
            finally
            {
                // Unloading in finally releases the domain even when the assert fails.
                AppDomain.Unload(domain);
            }
        }
    }
}
