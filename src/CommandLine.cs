/*
 * Parses slash-prefixed command-line switches into static string properties and builds the help
 * text for them. The static constructor reflects over the public static writable string properties
 * that carry DisplayName and records each in a shared dictionary keyed by property name.
 * ProcessArgs matches arguments against those keys case-insensitively. It joins the following
 * non-switch arguments into the property's value and appends each one to that switch's
 * SubArguments list. After a switch has been matched, its property is never null, so the matching
 * XxxEnabled property becomes true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace SignalStudio
{
    [Obfuscation(Exclude = true)]
    public class CommandLine
    {
        /// <summary>
        /// Passed to AttachConsole to attach to the console of the process that launched this one.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// Keys keep the property names' declared casing. Dictionary.Add throws on a duplicate, so
        /// each property name can be registered only once.
        /// </summary>
        protected static Dictionary<string, ArgumentInfo> dict = new Dictionary<string, ArgumentInfo>();

        [DllImport("kernel32.dll")]
        internal static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        internal static extern bool FreeConsole();

        [DisplayName("Get help")]
        [Description("")]
        public static string Help { get; set; }
        public static bool HelpEnabled { get { return !(Help == null); } }

        [DisplayName("Start server")]
        public static string StartServer { get; set; }
        public static bool StartServerEnabled { get { return !(StartServer == null); } }

        [DisplayName("ID")]
        public static string Id { get; set; }
        public static bool IdEnabled { get { return !(Id == null); } }

        [DisplayName("Load")]
        public static string Load { get; set; }
        public static bool LoadEnabled { get { return !(Load == null); } }

        [DisplayName("LogFile")]
        public static string LogFile { get; set; }
        public static bool LogFileEnabled { get { return !(LogFile == null); } }

        [DisplayName("Dump")]
        public static string Dump { get; set; }
        public static bool DumpEnabled { get { return !(Dump == null); } }

        static CommandLine()
        {
            // Runs before any static member is touched, so dict is filled before ProcessArgs,
            // FormatKey or GetDescriptions read it.
            Initialize(typeof(CommandLine));
        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected static void Initialize(Type t)
        {
            // The bool XxxEnabled properties are read-only and not strings, so this filter keeps
            // them out of the switch table.
            var pis = from pi in t.GetProperties(BindingFlags.Public | BindingFlags.Static)
                      where pi.PropertyType == typeof(string)
                          && pi.CanWrite 
                          && pi.GetCustomAttributes(typeof(DisplayNameAttribute), true).Length > 0
                      select pi;

            foreach (var pi in pis)
            {
                var ai = new ArgumentInfo();
                ai.Name = pi.Name;
                ai.PropertyInfo = pi;

                var attributes = pi.GetCustomAttributes(typeof(DisplayNameAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    var attribute = pi.GetCustomAttributes(typeof(DisplayNameAttribute), true)[0] as DisplayNameAttribute;
                    // Falls back to the property name only if the cast fails; the query above
                    // already guarantees the attribute exists.
                    ai.DisplayName = attribute != null ? attribute.DisplayName : pi.Name;
                }

                attributes = pi.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    var attribute = pi.GetCustomAttributes(typeof(DescriptionAttribute), true)[0] as DescriptionAttribute;
                    // A missing Description attribute leaves the empty default, which
                    // GetDescriptions treats as "no usage text"; Help's empty Description behaves
                    // the same way.
                    ai.Description = attribute != null ? attribute.Description : pi.Name;
                }

                attributes = pi.GetCustomAttributes(typeof(BrowsableAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    var attribute = pi.GetCustomAttributes(typeof(BrowsableAttribute), true)[0] as BrowsableAttribute;
                    // Browsable keeps its default of false unless the property carries a
                    // BrowsableAttribute.
                    ai.Browsable = attribute != null ? attribute.Browsable : pi.CanRead;
                }

                dict.Add(ai.Name, ai);
            }
        }

        public static string GetDescriptions()
        {
            // Both the usage name and BuildDate take the entry assembly's CodeBase, a file: URI;
            // BuildDate converts it to a local path itself.
            string filename = Path.GetFileName(Assembly.GetEntryAssembly().GetName().CodeBase);
            var bd = new BuildDate(Assembly.GetEntryAssembly().GetName().CodeBase);
            var ver = Assembly.GetExecutingAssembly().GetName().Version;

            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendFormat("Signal Studio Command Line {0} - {1}" + Environment.NewLine, ver, bd.MonthAndYear);
            sb.AppendLine();
            sb.AppendFormat("Usage: {0}", filename);
            // Keys are lower-cased only for display; ProcessArgs accepts any casing.
            foreach (var ai in dict)
            {
                sb.AppendFormat(" /{0}", ai.Key.ToLower());
                if (!string.IsNullOrEmpty(ai.Value.Description))
                {
                    sb.AppendFormat(" {0}", ai.Value.Description);
                }
            }
            sb.AppendLine();

            var maxLength = dict.Keys.Max(s => s.Length);

            foreach (var ai in dict)
            {
                sb.AppendFormat("/{0}", ai.Key.ToLower());
                sb.AppendLine();
                sb.AppendFormat("   {0}" + Environment.NewLine, ai.Value.DisplayName);
            }
            return sb.ToString();
        }

        protected static string FormatKey(string key)
        {
            // Maps a switch name in any casing to the stored key, for example "LOGFILE" to
            // "LogFile". Returns null when no key matches.
            return dict.Keys.FirstOrDefault(x => x.Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        internal static void EnableConsole()
        {
            // The return value is ignored, so a failed attach is not reported.
            AttachConsole(ATTACH_PARENT_PROCESS);
        }

        internal static void ProcessArgs(string[] args)
        {
            for (int pos = 0; pos < args.Length; pos++)
            {
                if (!string.IsNullOrEmpty(args[pos]))
                {
                    // Rewrites the caller's array in place, so anyone reading args afterwards sees
                    // "/Help".
                    if (args[pos].Equals("/?", StringComparison.Ordinal))
                    {
                        args[pos] = "/Help";
                    }

                    // TrimStart removes every leading slash, so "//help" also matches. The
                    // StartsWith check below keeps bare words such as "help" from being taken as
                    // switches.
                    var key = FormatKey(args[pos].TrimStart('/'));
                    if (args[pos].StartsWith("/") && key != null)
                    {
                        var ai = dict[key];

                        var subArgs = string.Empty;
                        if (pos < args.Length - 1)
                        {
                            var sb = new StringBuilder();
                            // Moves pos past each following argument that does not start with "/",
                            // so the outer loop resumes at the next switch. For example, /LogFile
                            // a.log Append sets LogFile to "a.log Append" and adds "a.log" and
                            // "Append" to SubArguments. An argument containing a space is quoted
                            // in the joined string but stored unquoted in the list.
                            for (; pos < args.Length - 1 && !args[pos + 1].StartsWith("/"); pos++)
                            {
                                if (sb.Length != 0)
                                    sb.Append(" ");
                                if (args[pos + 1].Contains(' '))
                                    sb.Append('\"');
                                sb.Append(args[pos + 1]);
                                // SubArguments is only ever appended to, so each ProcessArgs call
                                // over the same switches adds the values again.
                                ai.SubArguments.Add(args[pos + 1]);
                                if (args[pos + 1].Contains(' '))
                                    sb.Append('\"');
                            }
                            subArgs = sb.ToString();
                        }

                        var v = ai.PropertyInfo.GetValue(null, null);
                        // A repeated switch with no values keeps any earlier value. A bare switch
                        // stores an empty string, which is enough to mark it enabled.
                        if (v == null || subArgs.Length > 0)
                        {
                            ai.PropertyInfo.SetValue(null, subArgs, null);
                        }
                    }
                }
            }
        }

        public static ArgumentInfo GetArgumentInfo(string key)
        {
            ArgumentInfo ai;
            // Unlike ProcessArgs, this lookup is case-sensitive, so pass the name as declared, for
            // example "LogFile". It returns null for an unknown name.
            if (!dict.TryGetValue(key, out ai))
                return null;
            return ai;
        }
    }

    /// <summary>
    /// Holds per-switch metadata plus the raw values collected by ProcessArgs. The constructor
    /// starts the strings empty and SubArguments as an empty list, so readers need no null checks
    /// on them.
    /// </summary>
    public class ArgumentInfo
    {
        public string Name { get; set; }
        public PropertyInfo PropertyInfo { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Browsable { get; set; }
        public List<string> SubArguments { get; set; }
        public ArgumentInfo()
        {
            Name = string.Empty;
            DisplayName = string.Empty;
            Description = string.Empty;
            SubArguments = new List<string>();
        }
    }
}
