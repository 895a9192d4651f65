// Stand-in for the instruments the program drives over SCPI (signal generator, signal analyzer,
// arbitrary waveform generator, envelope generator): the SCPI parser and the parts every
// instrument shares (IEEE 488.2 common commands, error queue).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Instruments
{
    /// <summary>
    /// An instrument that keeps state and answers SCPI messages. Headers match in long or short
    /// form, any case, with optional nodes left out or written in brackets; a trailing number on
    /// a node is its suffix (ACP1, EXT2). A command it does not know, or cannot carry out, puts an
    /// error in the queue; a query that fails gets an empty reply, so no driver waits for a
    /// timeout.
    /// </summary>
    public abstract class ScpiDevice
    {
        private readonly List<Command> commands = new List<Command>();
        private readonly Queue<string> errors = new Queue<string>();

        protected ScpiDevice(string model, string firmware, string options)
        {
            Model = model;
            Firmware = firmware;
            Options = options;
            On("*IDN", c => c.Reply(string.Join(",", "Stand-in", Model, "000001", Firmware)));
            On("*OPT", c => c.Reply("\"" + Options + "\""));
            On("*RST", c => Reset());
            On("*CLS", c => errors.Clear());
            On("*OPC", c => c.Reply(c.IsQuery ? "1" : null));
            On("*WAI", c => { });
            On("SYSTem:ERRor[:NEXT]", c => c.Reply(errors.Count > 0 ? errors.Dequeue() : "+0,\"No error\""));
        }

        public string Model { get; set; }

        public string Firmware { get; set; }

        /// <summary>
        /// Comma-separated option codes, as *OPT? gives them.
        /// </summary>
        public string Options { get; set; }

        /// <summary>
        /// Carries out one message (header, arguments, at most one binary block); returns the
        /// reply without its line end, or null when there is none.
        /// </summary>
        public byte[] Execute(string text, byte[] block)
        {
            var message = text.Trim();
            if (message.Length == 0)
            {
                return null;
            }

            int space = message.IndexOfAny(new[] { ' ', '\t' });
            var header = (space < 0 ? message : message.Substring(0, space)).Replace("[", string.Empty).Replace("]", string.Empty);
            var call = new Call(header.EndsWith("?"), space < 0 ? string.Empty : message.Substring(space + 1).Trim(), block);
            var tokens = header.TrimEnd('?').TrimStart(':').Split(':');
            var command = commands.FirstOrDefault(x => x.Match(tokens, call));
            try
            {
                if (command == null)
                {
                    throw new ScpiException(-113, "Undefined header;" + header);
                }

                command.Handler(call);
                if (call.IsQuery && call.Result == null && !call.Withheld)
                {
                    throw new ScpiException(-113, "Undefined header;" + header);
                }
            }
            catch (ScpiException ex)
            {
                AddError(ex.Code, ex.Message);
                call.Fail();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                AddError(-224, "Illegal parameter value;" + message);
                call.Fail();
            }
            catch (Exception ex)
            {
                AddError(-200, "Execution error;" + message + ";" + ex.Message);
                call.Fail();
            }

            return call.IsQuery ? call.Result : null;
        }

        public void AddError(int code, string message)
        {
            if (errors.Count < 30)
            {
                errors.Enqueue(code.ToString("+0;-0", CultureInfo.InvariantCulture) + ",\"" + message + "\"");
            }
        }

        /// <summary>
        /// Sets the instrument to its preset state; stored files stay.
        /// </summary>
        protected abstract void Reset();

        /// <summary>
        /// Registers a header pattern such as "[:SENSe]:ACPower:OFFSet:LIST[:FREQuency]"; a node
        /// may list alternatives ("IMMediate|EXTernal"). Earlier patterns win.
        /// </summary>
        protected void On(string pattern, Action<Call> handler)
        {
            commands.Add(new Command(pattern, handler));
        }

        protected void Number(string pattern, Func<double> get, Action<double> set)
        {
            On(pattern, c =>
            {
                if (c.IsQuery)
                {
                    c.Reply(Format(get()));
                }
                else if (set == null)
                {
                    throw new ScpiException(-113, "Query only");
                }
                else
                {
                    set(c.Number(0));
                }
            });
        }

        protected void Switch(string pattern, Func<bool> get, Action<bool> set)
        {
            On(pattern, c =>
            {
                if (c.IsQuery)
                {
                    c.Reply(get() ? "1" : "0");
                }
                else
                {
                    set(c.Bool());
                }
            });
        }

        /// <summary>
        /// A text setting; set checks the text and stores its reply form.
        /// </summary>
        protected void Text(string pattern, Func<string> get, Action<string> set)
        {
            On(pattern, c =>
            {
                if (c.IsQuery)
                {
                    c.Reply(get());
                }
                else
                {
                    set(c.Text(0));
                }
            });
        }

        public static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// The first of the choices (long forms) the value names in long or short form, e.g.
        /// "FLAT" for "FLATtop"; anything else is an illegal value.
        /// </summary>
        public static string Choose(string value, params string[] choices)
        {
            foreach (var choice in choices)
            {
                if (Node.Names(choice, value))
                {
                    return choice.ToUpperInvariant();
                }
            }

            throw new ScpiException(-224, "Illegal parameter value;" + value);
        }

        private sealed class Command
        {
            private readonly Node[] nodes;

            public Command(string pattern, Action<Call> handler)
            {
                nodes = Regex.Matches(pattern, @"\[:?([^\]]+)\]|:?([^:\[]+)").Cast<Match>()
                    .Select(m => new Node(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, m.Groups[1].Success))
                    .ToArray();
                Handler = handler;
            }

            public Action<Call> Handler { get; private set; }

            public bool Match(string[] tokens, Call call)
            {
                var suffixes = new int[nodes.Length];
                var choices = new string[nodes.Length];
                if (!Match(tokens, 0, 0, suffixes, choices))
                {
                    return false;
                }

                call.Suffixes = suffixes;
                call.Choices = choices;
                return true;
            }

            private bool Match(string[] tokens, int t, int n, int[] suffixes, string[] choices)
            {
                if (n == nodes.Length)
                {
                    return t == tokens.Length;
                }

                if (t < tokens.Length)
                {
                    var token = tokens[t];
                    var name = token.TrimEnd("0123456789".ToCharArray());
                    var choice = nodes[n].Choices.FirstOrDefault(x => Node.Names(x, name.Length > 0 ? name : token));
                    if (choice != null)
                    {
                        suffixes[n] = name.Length > 0 && name.Length < token.Length ? int.Parse(token.Substring(name.Length), CultureInfo.InvariantCulture) : -1;
                        choices[n] = choice.ToUpperInvariant();
                        if (Match(tokens, t + 1, n + 1, suffixes, choices))
                        {
                            return true;
                        }
                    }
                }

                suffixes[n] = -1;
                choices[n] = null;
                return nodes[n].Optional && Match(tokens, t, n + 1, suffixes, choices);
            }
        }

        private sealed class Node
        {
            public Node(string text, bool optional)
            {
                Choices = text.Split('|');
                Optional = optional;
            }

            public string[] Choices { get; private set; }

            public bool Optional { get; private set; }

            /// <summary>
            /// Whether the word is the long form or the short form (its capitals) of the node.
            /// </summary>
            public static bool Names(string longForm, string word)
            {
                var shortForm = new string(longForm.Where(ch => !char.IsLower(ch)).ToArray());
                return word.Equals(longForm, StringComparison.OrdinalIgnoreCase) || word.Equals(shortForm, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// One parsed message: query or command, its arguments, and the node suffixes and choices the
    /// pattern matched (-1 and null for nodes left out).
    /// </summary>
    public sealed class Call
    {
        private readonly string[] arguments;

        public Call(bool isQuery, string arguments, byte[] block)
        {
            IsQuery = isQuery;
            Block = block;
            this.arguments = Regex.Matches(arguments, "\"[^\"]*\"|[^,]+").Cast<Match>().Select(m => m.Value.Trim()).Where(x => x.Length > 0).ToArray();
        }

        public bool IsQuery { get; private set; }

        public byte[] Block { get; private set; }

        public int[] Suffixes { get; set; }

        public string[] Choices { get; set; }

        public byte[] Result { get; private set; }

        public bool Withheld { get; private set; }

        public int Count => arguments.Length;

        /// <summary>
        /// The suffix of pattern node n, or fallback when it has none.
        /// </summary>
        public int Suffix(int n, int fallback) => Suffixes[n] < 0 ? fallback : Suffixes[n];

        public string Text(int i)
        {
            if (i >= arguments.Length)
            {
                throw new ScpiException(-109, "Missing parameter");
            }

            return arguments[i].Trim('"');
        }

        public double Number(int i)
        {
            return double.Parse(Text(i), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public double[] Numbers() => Enumerable.Range(0, Count).Select(Number).ToArray();

        public bool Bool()
        {
            return ScpiDevice.Choose(Text(0), "ON", "OFF", "1", "0") is var x && (x == "ON" || x == "1");
        }

        public void Reply(string text)
        {
            Result = text == null ? null : Encoding.ASCII.GetBytes(text);
        }

        public void Reply(byte[] bytes)
        {
            Result = bytes;
        }

        /// <summary>
        /// Replies with a definite-length block.
        /// </summary>
        public void ReplyBlock(byte[] data)
        {
            var length = data.Length.ToString(CultureInfo.InvariantCulture);
            var head = Encoding.ASCII.GetBytes("#" + length.Length + length);
            Result = head.Concat(data).ToArray();
        }

        /// <summary>
        /// No reply at all, as for a measurement that waits for its trigger.
        /// </summary>
        public void Withhold()
        {
            Result = null;
            Withheld = true;
        }

        /// <summary>
        /// A failed query answers with an empty line; a failed command with nothing.
        /// </summary>
        public void Fail()
        {
            Result = IsQuery ? new byte[0] : null;
            Withheld = false;
        }
    }

    public class ScpiException : Exception
    {
        public ScpiException(int code, string message)
            : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }
}
