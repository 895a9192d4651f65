// Stand-in for the MATLAB automation server (ProgID "Matlab.Desktop.Application"), a host program
// that is not rebuilt here. Where COM cannot create the real server, the program takes a loaded
// type carrying that ProgID: this one, once its assembly is loaded (/load Matlab.dll, or by the
// tests). It keeps workspaces of named values and evaluates, against the base workspace, exactly
// the commands the program sends:
//   [target =] name[;]           a variable's value, or a call of who or pwd
//   [target =] name(variable)[;] a call of size, class or isreal
//   clear [name ...]             removes the named variables, or all of them
//   cd('folder')[;]              changes the folder pwd tells, when it exists
// Without a target a call's value goes to ans; without ';' the value is displayed as MATLAB does.
// Anything else answers with MATLAB-like error text ("??? Undefined function or variable 'x'.").
// A script of several lines runs line by line: the outputs follow one another, and the first
// error ends the script.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MatlabStandIn
{
    [ProgId("Matlab.Desktop.Application")]
    public class AutomationServer : MLApp.MLApp
    {
        private const string BaseWorkspace = "base";

        private static readonly Regex Statement = new Regex(@"^\s*(?:(?<target>[A-Za-z]\w*)\s*=\s*)?(?<name>[A-Za-z]\w*)\s*(?:\(\s*(?<arg>[A-Za-z]\w*)\s*\))?\s*(?<quiet>;)?\s*$");

        private static readonly Regex ClearStatement = new Regex(@"^\s*clear((?:\s+[A-Za-z]\w*)*)\s*;?\s*$");

        private static readonly Regex CdStatement = new Regex(@"^\s*cd\s*\(\s*'(?<folder>(?:[^']|'')*)'\s*\)\s*;?\s*$");

        private readonly Dictionary<string, SortedDictionary<string, Variable>> workspaces = new Dictionary<string, SortedDictionary<string, Variable>>();

        /// <summary>
        /// The functions the stand-in knows, with the number of arguments each takes.
        /// </summary>
        private readonly Dictionary<string, Tuple<int, Func<Variable[], Variable>>> functions;

        private string folder = Environment.CurrentDirectory;

        public AutomationServer()
        {
            functions = new Dictionary<string, Tuple<int, Func<Variable[], Variable>>>
            {
                ["size"] = Tuple.Create(1, (Func<Variable[], Variable>)(a => new Variable(new double[,] { { a[0].Rows, a[0].Columns } }))),
                ["class"] = Tuple.Create(1, (Func<Variable[], Variable>)(a => Variable.Text(a[0].Class))),
                ["isreal"] = Tuple.Create(1, (Func<Variable[], Variable>)(a => new Variable(new[,] { { a[0].Imaginary == null && a[0].Class != "cell" } }))),
                ["who"] = Tuple.Create(0, (Func<Variable[], Variable>)(a => Who())),
                ["pwd"] = Tuple.Create(0, (Func<Variable[], Variable>)(a => Variable.Text(folder))),
            };
        }

        /// <summary>
        /// The server has no command window; the flag is only kept.
        /// </summary>
        public int Visible { get; set; }

        public string Execute(string Name)
        {
            var output = string.Empty;
            try
            {
                foreach (var line in Name.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    output += Run(line);
                }
                return output;
            }
            catch (COMException ex)
            {
                return output + "??? " + ex.Message + "\n";
            }
        }

        public void Feval(string bstrName, int nargout, out object pvarArgOut, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9, object arg10, object arg11, object arg12, object arg13, object arg14, object arg15, object arg16, object arg17, object arg18, object arg19, object arg20, object arg21, object arg22, object arg23, object arg24, object arg25, object arg26, object arg27, object arg28, object arg29, object arg30, object arg31, object arg32)
        {
            var args = new[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10, arg11, arg12, arg13, arg14, arg15, arg16, arg17, arg18, arg19, arg20, arg21, arg22, arg23, arg24, arg25, arg26, arg27, arg28, arg29, arg30, arg31, arg32 };
            if (nargout > 1)
            {
                throw Failure("Too many output arguments.");
            }
            var result = Call(bstrName, args.TakeWhile(x => x != null).Select(Variable.FromObject).ToArray());
            pvarArgOut = nargout == 0 ? null : new[] { result.ToObject() };
        }

        public string GetCharArray(string Name, string Workspace)
        {
            var value = Find(Name, Workspace);
            if (value.Class != "char")
            {
                throw Failure("'" + Name + "' is not a char array.");
            }
            return (string)value.ToObject();
        }

        /// <summary>
        /// Fills pr and pi, dimensioned by the caller as the matrix is (or as vectors of its
        /// length), with its real and imaginary parts; an empty pi is left alone.
        /// </summary>
        public void GetFullMatrix(string Name, string Workspace, ref Array pr, ref Array pi)
        {
            var value = Find(Name, Workspace);
            if (!value.IsNumeric)
            {
                throw Failure("'" + Name + "' is not a numeric matrix.");
            }
            Fill(pr, value, (i, j) => Convert.ToDouble(value.Real.GetValue(i, j)));
            if (pi != null && pi.Length > 0)
            {
                Fill(pi, value, (i, j) => value.Imaginary?[i, j] ?? 0);
            }
        }

        public object GetVariable(string Name, string Workspace)
        {
            return Find(Name, Workspace).ToObject();
        }

        public void GetWorkspaceData(string Name, string Workspace, out object pdata)
        {
            pdata = GetVariable(Name, Workspace);
        }

        public void MaximizeCommandWindow()
        {
            // No command window.
        }

        public void MinimizeCommandWindow()
        {
            // No command window.
        }

        public void PutCharArray(string Name, string Workspace, string charArray)
        {
            Space(Workspace)[Name] = Variable.Text(charArray);
        }

        /// <summary>
        /// Stores a double matrix (a vector as a row); a null or empty pi stores it real.
        /// </summary>
        public void PutFullMatrix(string Name, string Workspace, Array pr, Array pi)
        {
            var real = Variable.Matrix(pr);
            var imaginary = pi == null || pi.Length == 0 ? null : (double[,])Variable.Matrix(pi);
            if (imaginary != null && (imaginary.GetLength(0) != real.GetLength(0) || imaginary.GetLength(1) != real.GetLength(1)))
            {
                throw Failure("The real and imaginary parts differ in size.");
            }
            Space(Workspace)[Name] = new Variable((double[,])real, imaginary);
        }

        public void PutWorkspaceData(string Name, string Workspace, object data)
        {
            Space(Workspace)[Name] = Variable.FromObject(data);
        }

        /// <summary>
        /// Ends the session: every workspace is gone.
        /// </summary>
        public void Quit()
        {
            workspaces.Clear();
        }

        internal static COMException Failure(string message)
        {
            return new COMException(message, unchecked((int)0x80004005));
        }

        private string Run(string command)
        {
            var space = Space(BaseWorkspace);
            var cd = CdStatement.Match(command);
            if (cd.Success)
            {
                var next = cd.Groups["folder"].Value.Replace("''", "'");
                if (!Directory.Exists(Path.Combine(folder, next)))
                {
                    throw Failure("Error using cd\nCannot CD to " + next + " (Name is nonexistent or not a directory).");
                }
                folder = Path.GetFullPath(Path.Combine(folder, next));
                return string.Empty;
            }

            var clear = ClearStatement.Match(command);
            if (clear.Success)
            {
                var names = clear.Groups[1].Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (names.Length == 0)
                {
                    space.Clear();
                }
                foreach (var name in names)
                {
                    space.Remove(name);
                }
                return string.Empty;
            }

            var statement = Statement.Match(command);
            if (!statement.Success)
            {
                throw Failure("Error: Invalid expression.");
            }
            var called = statement.Groups["name"].Value;
            var arg = statement.Groups["arg"];
            var target = statement.Groups["target"].Success ? statement.Groups["target"].Value : null;
            if (space.TryGetValue(called, out var value))
            {
                if (arg.Success)
                {
                    throw Failure("Error: Indexing is not understood by the stand-in.");
                }
                target = target ?? called;
            }
            else
            {
                value = Call(called, arg.Success ? new[] { Lookup(space, arg.Value) } : new Variable[0]);
                target = target ?? "ans";
            }
            space[target] = value;
            return statement.Groups["quiet"].Success ? string.Empty : "\n" + target + " =\n\n" + value.Display() + "\n\n";
        }

        private Variable Call(string name, Variable[] args)
        {
            if (!functions.TryGetValue(name, out var function))
            {
                throw Failure("Undefined function or variable '" + name + "'.");
            }
            if (args.Length != function.Item1)
            {
                throw Failure("Error using " + name + "\nWrong number of input arguments.");
            }
            return function.Item2(args);
        }

        /// <summary>
        /// The base workspace's names, sorted, as a column cell.
        /// </summary>
        private Variable Who()
        {
            var names = Space(BaseWorkspace).Keys.ToArray();
            var cell = new string[names.Length, 1];
            for (int i = 0; i < names.Length; i++)
            {
                cell[i, 0] = names[i];
            }
            return new Variable(cell);
        }

        private Variable Find(string name, string workspace)
        {
            return Lookup(Space(workspace), name);
        }

        private static Variable Lookup(IDictionary<string, Variable> space, string name)
        {
            if (!space.TryGetValue(name, out var value))
            {
                throw Failure("Undefined function or variable '" + name + "'.");
            }
            return value;
        }

        private SortedDictionary<string, Variable> Space(string workspace)
        {
            if (!workspaces.TryGetValue(workspace, out var space))
            {
                space = new SortedDictionary<string, Variable>(StringComparer.Ordinal);
                workspaces[workspace] = space;
            }
            return space;
        }

        /// <summary>
        /// Writes each element (row i, column j) into a rows x columns array, or into a vector of
        /// that length in column-major order.
        /// </summary>
        private static void Fill(Array target, Variable shape, Func<int, int, double> element)
        {
            var fits = target.Rank == 2
                ? target.GetLength(0) == shape.Rows && target.GetLength(1) == shape.Columns
                : target.Length == shape.Rows * shape.Columns;
            if (!fits)
            {
                throw Failure("The array is not dimensioned " + shape.Rows + " x " + shape.Columns + ".");
            }
            for (int j = 0; j < shape.Columns; j++)
            {
                for (int i = 0; i < shape.Rows; i++)
                {
                    if (target.Rank == 2)
                    {
                        target.SetValue(element(i, j), i, j);
                    }
                    else
                    {
                        target.SetValue(element(i, j), j * shape.Rows + i);
                    }
                }
            }
        }
    }
}
