using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using SignalStudio;
using SignalStudio.Framework.MainMenu;
using SignalStudio.Framework.MainMenu.Models;
using SignalStudio.Framework.Shell;
using SignalStudio.Framework.ToolBars;
using SignalStudio.Framework.ToolBars.Models;
using SignalStudio.Framework.UpperInfo;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The start and the shell, as far as they run without WPF: the log file, the usage text, and
    /// the shell's menu, toolbar and File New over the program's own exports.
    /// </summary>
    public class ShellTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LogFileGetsEveryMessageOfEachApplicationsLog(bool append)
        {
            // As /logfile path [append] sets it up: one file log registered with each application's log.
            var fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, "earlier run" + Environment.NewLine);
            var fileLog = new FileLog { FileName = fileName, AppendingEnabled = append };
            var first = new Log();
            var second = new Log();
            first.Register(fileLog);
            second.Register(fileLog);

            first.Info("capture {0} done", 1);
            second.Warning("no {file}");
            first.Error(new InvalidOperationException("lost"));

            var lines = File.ReadAllLines(fileName);
            File.Delete(fileName);
            Assert.Equal(append, lines.Contains("earlier run"));
            Assert.Equal(new[] { "Info: capture 1 done", "Warning: no {file}", "Error: lost" },
                lines.Where(x => x != "earlier run").Select(x => x.Substring(x.IndexOf(' ', 11) + 1)));
        }

        [Fact]
        public void UsageNamesEverySwitch()
        {
            // GetDescriptions names the entry assembly, which a test host lacks: a small program
            // that prints nothing but hands back the usage is run in a domain of its own.
            var binDir = Path.GetDirectoryName(typeof(CommandLine).Assembly.Location);
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Usage"), AssemblyBuilderAccess.Save, dir);
            var type = builder.DefineDynamicModule("Usage", "Usage.exe").DefineType("Usage", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            var il = main.GetILGenerator();
            il.Emit(OpCodes.Call, typeof(AppDomain).GetProperty("CurrentDomain").GetGetMethod());
            il.Emit(OpCodes.Ldstr, "usage");
            il.Emit(OpCodes.Call, typeof(CommandLine).GetMethod("GetDescriptions"));
            il.Emit(OpCodes.Callvirt, typeof(AppDomain).GetMethod("SetData", new[] { typeof(string), typeof(object) }));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            builder.SetEntryPoint(main);
            builder.Save("Usage.exe");

            var domain = AppDomain.CreateDomain("Usage", null, new AppDomainSetup { ApplicationBase = binDir });
            string usage;
            try
            {
                domain.ExecuteAssembly(Path.Combine(dir, "Usage.exe"));
                usage = (string)domain.GetData("usage");
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }

            var lines = usage.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Contains("Usage: Usage.exe /help /startserver /id /load /logfile /dump", lines);
            var switches = new[] { "/help", "Get help", "/startserver", "Start server", "/id", "ID", "/load", "Load", "/logfile", "LogFile", "/dump", "Dump" };
            Assert.Equal(switches, lines.SkipWhile(x => x != "/help").Take(12).Select(x => x.Trim()));
        }
    }
}
