/*
 * Checks how CommandLine parses '/'-prefixed switches. The constructor clears the static value and
 * sub-arguments of each listed switch, ProcessArgs reaches the private static parser through
 * reflection, and each case reads the switch's public static property back.
 */
using System.Reflection;
using SignalStudio;
using Xunit;

namespace App.Tests
{
    public class CommandLineTests
    {
        private static readonly string[] Switches = { "Help", "StartServer", "Id", "Load", "LogFile", "Dump" };

        /// <summary>
        /// CommandLine keeps its switches in static state: each test starts with none given.
        /// </summary>
        public CommandLineTests()
        {
            foreach (var name in Switches)
            {
                var info = CommandLine.GetArgumentInfo(name);
                // A null target with SetValue sets the static property.
                info.PropertyInfo.SetValue(null, null);
                info.SubArguments.Clear();
            }
        }

        private static void ProcessArgs(params string[] args) =>
            typeof(CommandLine).GetMethod("ProcessArgs", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });

        [Theory]
        [InlineData("/LOGFILE|C:\\my log.txt|append", "LogFile", "\"C:\\my log.txt\" append")]
        [InlineData("/?", "Help", "")]
        [InlineData("/id|7|/Load|x.dll", "Id", "7")]
        [InlineData("/id|7|/Load|x.dll", "Load", "x.dll")]
        [InlineData("/load|a.dll|/load", "Load", "a.dll")]
        [InlineData("stray|/nope|x|/dump", "Dump", "")]
        [InlineData("/nope|x|/dump", "StartServer", null)]
        public void ProcessArgsSetsEachSwitchToItsValues(string args, string property, string expected)
        {
            // '|' separates tokens, so one string can carry several arguments, including ones with
            // spaces.
            ProcessArgs(args.Split('|'));

            Assert.Equal(expected, typeof(CommandLine).GetProperty(property).GetValue(null));
        }

        [Fact]
        public void GetArgumentInfoDescribesASwitchAndItsRawValues()
        {
            ProcessArgs("/logfile", "C:\\my log.txt", "append", "/startserver");

            var info = CommandLine.GetArgumentInfo("LogFile");
            Assert.Equal("LogFile", info.DisplayName);
            // SubArguments keep the raw tokens, without the quoting that the property's value
            // shows.
            Assert.Equal(new[] { "C:\\my log.txt", "append" }, info.SubArguments);
            Assert.Equal("Start server", CommandLine.GetArgumentInfo("StartServer").DisplayName);
            Assert.True(CommandLine.StartServerEnabled);
            // An unknown name gives null rather than throwing.
            Assert.Null(CommandLine.GetArgumentInfo("Unknown"));
        }
    }
}
