/*
 * Wraps a MATLAB automation server object and forwards the MatlabServiceBase calls to it. Start
 * must succeed before anything reaches the server. Every forwarding member first checks Started,
 * and when it is false returns an empty string, null or zero, or does nothing. Execute adds script
 * handling on top of the forwarding: it turns MATLAB error text in the output into exceptions and
 * clears Started when the server call raises a TargetException, after which Start has to be called
 * again.
 */
using System;

namespace SignalStudio.Engine
{
    public class MatlabService : MatlabServiceBase
    {
        /// <summary>
        /// Assigned only by Start and used only while Started is true.
        /// </summary>
        private MLApp.MLApp matlab;
        /// <summary>
        /// Must be assigned before Start is called, because the failure path of Start writes its
        /// warning through it.
        /// </summary>
        public LogBase Log { get; set; }

        public MatlabService()
        {
        }

        public override MatlabServiceBase Start()
        {
            try
            {
                // Repeated calls keep the running instance; after Quit or a failed Execute a new
                // instance is created.
                if (!this.Started)
                {
                    // Where COM finds no ProgID (not registered, or no COM as under Mono) a loaded
                    // type carrying it stands in; without one this yields null and CreateInstance
                    // throws, which the catch below turns into Started = false.
                    var appType = TypeFromProgId("Matlab.Desktop.Application");
                    this.matlab = Activator.CreateInstance(appType) as MLApp.MLApp;
                    this.Started = true;
                }
            }
            catch
            {
                // Any failure to find or create the server becomes a warning rather than an
                // exception, so callers must read Started to learn whether it worked.
                this.Log.Warning("MATLAB is not started.");
                this.Started = false;
            }
            // Returns the same instance so a caller can chain a call directly onto Start.
            return this;
        }

        public override string Execute(string name)
        {
            // Without a server, or with no script text, the result is an empty string rather than
            // an exception.
            if (!this.Started || string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            var result = string.Empty;

            // split by new line, so that '\r' and empty lines are dropped from a script
            var splittedCode = name.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // Several lines are joined by '\n' and run as one script, so a statement may span
                // lines (a loop) and MATLAB stops at the first error, whose text ends the output
                // that is checked below.
                if (splittedCode.Length == 1)
                {
                    result = this.matlab.Execute(name);
                }
                else
                {
                    result = this.matlab.Execute(string.Join("\n", splittedCode));
                }
            }
            catch (System.Reflection.TargetException ex)
            {
                // A TargetException from the server call clears Started, so later calls return
                // neutral values until Start runs again, and the error is rethrown with a hint
                // pointing to the menu item.
                this.Started = false;
                throw new InvalidOperationException("Failed to execute MATLAB command. Please execute Tools -> Start MATLAB menu item.", ex);
            }

            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }

            // Detection is by substring only, so any output that contains the word Error anywhere
            // is treated as a failed script and raises an exception.
            if (result.Contains("Undefined function or variable") ||
                result.Contains("Undefined function") ||
                result.Contains("Undefined variable") ||
                result.Contains("Error"))
            {
                // Trim removes leading and trailing question marks and line breaks from the MATLAB
                // text before it goes into the exception message.
                throw new Exception("Failed to execute the matlab user script file in matlab: " + result.Trim(new char[] { '?', '\n', '\r' }));
            }

            return result;
        }

        public override void Feval(string bstrName, int nargout, out object pvarArgOut, object arg1 = null, object arg2 = null, object arg3 = null, object arg4 = null, object arg5 = null, object arg6 = null, object arg7 = null, object arg8 = null, object arg9 = null, object arg10 = null, object arg11 = null, object arg12 = null, object arg13 = null, object arg14 = null, object arg15 = null, object arg16 = null, object arg17 = null, object arg18 = null, object arg19 = null, object arg20 = null, object arg21 = null, object arg22 = null, object arg23 = null, object arg24 = null, object arg25 = null, object arg26 = null, object arg27 = null, object arg28 = null, object arg29 = null, object arg30 = null, object arg31 = null, object arg32 = null)
        {
            // Without a server the out argument is set to null, so the call still returns
            // normally.
            if (!this.Started)
            {
                pvarArgOut = null;
                return;
            }
            // Arguments the caller leaves out are passed as null; nargout tells MATLAB how many
            // results to place in pvarArgOut.
            this.matlab.Feval(bstrName, nargout, out pvarArgOut, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10, arg11, arg12, arg13, arg14, arg15, arg16, arg17, arg18, arg19, arg20, arg21, arg22, arg23, arg24, arg25, arg26, arg27, arg28, arg29, arg30, arg31, arg32);
        }


        public override string GetCharArray(string name, string workspace)
        {
            if (!this.Started)
            {
                return string.Empty;
            }
            return this.matlab.GetCharArray(name, workspace);
        }

        /// <summary>
        /// pr and pi are left exactly as the caller passed them when no server is running.
        /// </summary>
        public override void GetFullMatrix(string name, string workspace, ref Array pr, ref Array pi)
        {
            if (!this.Started)
            {
                return;
            }
            this.matlab.GetFullMatrix(name, workspace, ref pr, ref pi);
        }

        public override object GetVariable(string name, string Workspace)
        {
            if (!this.Started)
            {
                return null;
            }
            return this.matlab.GetVariable(name, Workspace);
        }

        public override void GetWorkspaceData(string name, string Workspace, out object pdata)
        {
            if (!this.Started)
            {
                pdata = null;
                return;
            }
            this.matlab.GetWorkspaceData(name, Workspace, out pdata);
        }

        public override void MaximizeCommandWindow()
        {
            if (this.Started)
            {
                this.matlab.MaximizeCommandWindow();
            }
        }

        public override void MinimizeCommandWindow()
        {
            if (this.Started)
            {
                this.matlab.MinimizeCommandWindow();
            }
        }

        public override void PutCharArray(string name, string Workspace, string charArray)
        {
            if (this.Started)
            {
                this.matlab.PutCharArray(name, Workspace, charArray);
            }
        }

        public override void PutFullMatrix(string name, string Workspace, Array pr, Array pi)
        {
            if (this.Started)
            {
                this.matlab.PutFullMatrix(name, Workspace, pr, pi);
            }
        }

        public override void PutWorkspaceData(string name, string Workspace, object data)
        {
            if (this.Started)
            {
                this.matlab.PutWorkspaceData(name, Workspace, data);
            }
        }

        public override void Quit()
        {
            if (!this.Started)
            {
                return;
            }
            // Started is cleared only after Quit returns, so if the server call throws, the
            // instance still counts as started.
            this.matlab.Quit();
            this.Started = false;
        }

        public override int Visible
        {
            get
            {
                // Reads 0 when no server is running; a value assigned while stopped is discarded,
                // not kept for the next Start.
                if (!this.Started)
                {
                    return 0;
                }
                return this.matlab.Visible;
            }
            set
            {
                if (this.Started)
                {
                    this.matlab.Visible = value;
                }
            }
        } 
    }
}
