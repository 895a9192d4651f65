using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SignalStudio
{
    /// <summary>
    /// A MATLAB automation session: the server's own members, which a subclass hands on to the
    /// server, and helpers built on them that read and write the base workspace. The helpers ask
    /// MATLAB for a value by assigning it to a scratch variable, reading that and clearing it again.
    /// </summary>
    public abstract class MatlabServiceBase
    {
        /// <summary>
        /// The workspace the helpers read and write.
        /// </summary>
        private const string BaseWorkspace = "base";

        /// <summary>
        /// The scratch variable that holds a value asked for, cleared right after it is read.
        /// </summary>
        private const string ResultName = "serviceResult__";

        public bool Started { get; protected set; }

        public abstract MatlabServiceBase Start();

        public abstract string Execute(string name);

        public abstract void Feval(string bstrName, int nargout, out object pvarArgOut, object arg1 = null, object arg2 = null, object arg3 = null, object arg4 = null, object arg5 = null, object arg6 = null, object arg7 = null, object arg8 = null, object arg9 = null, object arg10 = null, object arg11 = null, object arg12 = null, object arg13 = null, object arg14 = null, object arg15 = null, object arg16 = null, object arg17 = null, object arg18 = null, object arg19 = null, object arg20 = null, object arg21 = null, object arg22 = null, object arg23 = null, object arg24 = null, object arg25 = null, object arg26 = null, object arg27 = null, object arg28 = null, object arg29 = null, object arg30 = null, object arg31 = null, object arg32 = null);

        public abstract string GetCharArray(string name, string workspace);

        public abstract void GetFullMatrix(string name, string workspace, ref Array pr, ref Array pi);

        public abstract object GetVariable(string name, string Workspace);

        public abstract void GetWorkspaceData(string name, string Workspace, out object pdata);

        public abstract void MaximizeCommandWindow();

        public abstract void MinimizeCommandWindow();

        public abstract void PutCharArray(string name, string Workspace, string charArray);

        public abstract void PutFullMatrix(string name, string Workspace, Array pr, Array pi);

        public abstract void PutWorkspaceData(string name, string Workspace, object data);

        public abstract void Quit();

        public abstract int Visible { get; set; }

        /// <summary>
        /// The text value of a command, e.g. the working folder for "pwd"; empty when not started.
        /// </summary>
        public string Invoke(string command)
        {
            return Convert.ToString(Evaluate(command));
        }

        /// <summary>
        /// The names of the variables in the workspace.
        /// </summary>
        public string[] GetVariableNames()
        {
            return Elements(Evaluate("who")).Select(Convert.ToString).ToArray();
        }

        /// <summary>
        /// Rows and columns of a variable; 0 x 0 when not started.
        /// </summary>
        public Tuple<long, long> SizeOfMatrix(string name)
        {
            var size = Elements(Evaluate("size(" + name + ")") ?? new double[2]).Select(Convert.ToInt64).ToArray();
            return Tuple.Create(size[0], size[1]);
        }

        public bool IsComplex(string name)
        {
            return !Convert.ToBoolean(Evaluate("isreal(" + name + ")") ?? true);
        }

        /// <summary>
        /// True for double and single variables.
        /// </summary>
        public bool IsFloat(string name)
        {
            var type = ClassOf(name);
            return type == "double" || type == "single";
        }

        /// <summary>
        /// True for uint8 variables.
        /// </summary>
        public bool IsByte(string name)
        {
            return ClassOf(name) == "uint8";
        }

        /// <summary>
        /// The elements of a numeric variable in MATLAB's (column-major) order.
        /// </summary>
        public Complex[] GetComplexArray(string name)
        {
            var parts = GetMatrixParts(name);
            return Elements(parts[0]).Zip(Elements(parts[1]), (re, im) => new Complex(Convert.ToDouble(re), Convert.ToDouble(im))).ToArray();
        }

        /// <summary>
        /// The real parts of a numeric variable's elements in MATLAB's (column-major) order.
        /// </summary>
        public double[] GetDoubleArray(string name)
        {
            return Elements(GetMatrixParts(name)[0]).Select(Convert.ToDouble).ToArray();
        }

        /// <summary>
        /// The elements of a uint8 variable in MATLAB's (column-major) order.
        /// </summary>
        public byte[] GetByteArray(string name)
        {
            return Elements(GetVariable(name, BaseWorkspace)).Select(Convert.ToByte).ToArray();
        }

        /// <summary>
        /// Stores the samples as a complex column vector.
        /// </summary>
        public void PutComplexArray(string name, Complex[] data)
        {
            var pr = new double[data.Length, 1];
            var pi = new double[data.Length, 1];
            for (int i = 0; i < data.Length; i++)
            {
                pr[i, 0] = data[i].Real;
                pi[i, 0] = data[i].Imaginary;
            }
            PutFullMatrix(name, BaseWorkspace, pr, pi);
        }

        /// <summary>
        /// The COM class registered for the ProgID or, where COM finds none (not registered, or no COM
        /// at all as under Mono), a loaded type carrying ProgIdAttribute with it; null without either.
        /// </summary>
        protected static Type TypeFromProgId(string progId)
        {
            Type type = null;
            try
            {
                type = Type.GetTypeFromProgID(progId);
            }
            catch (NotImplementedException)
            {
            }
            return type ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .FirstOrDefault(x => x.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == progId));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(x => x != null);
            }
        }

        /// <summary>
        /// Real and imaginary parts of a numeric variable, each rows x columns.
        /// </summary>
        private Array[] GetMatrixParts(string name)
        {
            var size = SizeOfMatrix(name);
            Array pr = new double[size.Item1, size.Item2];
            Array pi = new double[size.Item1, size.Item2];
            GetFullMatrix(name, BaseWorkspace, ref pr, ref pi);
            return new[] { pr, pi };
        }

        private string ClassOf(string name)
        {
            return Convert.ToString(Evaluate("class(" + name + ")"));
        }

        /// <summary>
        /// The value of a MATLAB expression as the server hands it over; null when not started.
        /// </summary>
        private object Evaluate(string expression)
        {
            Execute(ResultName + " = " + expression + ";");
            try
            {
                return GetVariable(ResultName, BaseWorkspace);
            }
            finally
            {
                Execute("clear " + ResultName);
            }
        }

        /// <summary>
        /// The elements of a value handed over by the server, matrices in column-major order; a
        /// scalar is one element, null none.
        /// </summary>
        private static IEnumerable<object> Elements(object value)
        {
            var array = value as Array;
            if (array == null)
            {
                return value == null ? Enumerable.Empty<object>() : new[] { value };
            }
            if (array.Rank != 2)
            {
                return array.Cast<object>();
            }
            return Enumerable.Range(0, array.GetLength(1))
                .SelectMany(j => Enumerable.Range(0, array.GetLength(0)).Select(i => array.GetValue(i, j)));
        }
    }
}
