/*
 * Declares a COM dispatch interface through which managed code drives an external automation
 * server. Callers use it to exchange values identified by a name and a workspace string, send a
 * string to Execute, call Feval with up to 32 arguments, and control the command window,
 * visibility and Quit. Every member is reached late-bound through IDispatch by its DispId, and
 * each argument and result crosses the boundary as a VARIANT. Nothing here starts the server; a
 * caller must obtain the COM object elsewhere and cast it to this interface before any call.
 */
namespace MLApp
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// GuidAttribute supplies the interface identifier the runtime uses when it asks the COM object
    /// for this interface. ComImport marks the type as describing an existing COM interface rather
    /// than one defined by managed code. InterfaceIsIDispatch means calls are not bound to vtable
    /// slots: each one is dispatched through IDispatch::Invoke using the member's DispId.
    /// Reordering members here therefore changes nothing, while changing a DispId sends the call to
    /// a different server member or makes it fail.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("669CEC93-6E22-11CF-A4D6-00A024583C19")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface DIMLApp
    {
        
        /// <summary>
        /// Takes a Name and a Workspace string plus two arrays, pr and pi, passed by reference and
        /// marked In and Out. The caller passes array variables that the server may fill or
        /// replace, and must read the results back from those same variables after the call
        /// returns. DispIds increase through the interface from this value, and the getter and
        /// setter of Visible share one.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        void GetFullMatrix([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Workspace, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] ref global::System.Array pr, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] ref global::System.Array pi);
        
        /// <summary>
        /// Unlike GetFullMatrix, pr and pi here are marked In only and passed by value. Data
        /// therefore flows only toward the server, and the call does not reassign the caller's
        /// array variables. Name and Workspace travel as BSTR strings, as in the other named-value
        /// members.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        void PutFullMatrix([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Workspace, [global::System.Runtime.InteropServices.InAttribute()] global::System.Array pr, [global::System.Runtime.InteropServices.InAttribute()] global::System.Array pi);
        
        /// <summary>
        /// Sends one BSTR string, Name, and hands back the server's BSTR result as a managed
        /// string. Any text the server produces arrives only through this return value, since the
        /// method has no out parameters.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        string Execute([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// Parameterless and void, paired with MaximizeCommandWindow below. The pair differ only in
        /// DispId, so swapping the two ids would swap their effects.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678275)]
        void MinimizeCommandWindow();
        
        /// <summary>
        /// Counterpart of MinimizeCommandWindow, also parameterless and void, dispatched by its own
        /// DispId one above the minimize call.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678276)]
        void MaximizeCommandWindow();
        
        /// <summary>
        /// Takes no arguments and returns nothing. Like every member here it is invoked by DispId,
        /// so the name Quit has no bearing on which server member runs.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        void Quit();
        
        /// <summary>
        /// Takes Name and Workspace and returns a BSTR converted to a managed string, whereas
        /// GetFullMatrix returns its data through ref arrays. PutCharArray is the matching write
        /// with the same two leading parameters.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678278)]
        string GetCharArray([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Workspace);
        
        /// <summary>
        /// Sends a third BSTR, charArray, alongside Name and Workspace and returns nothing, so the
        /// caller learns of no result beyond the call completing.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678279)]
        void PutCharArray([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Workspace, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string charArray);
        
        /// <summary>
        /// Declared as int rather than bool, so callers exchange integer values. Both accessors are
        /// declared, so the property can be read and written.
        /// </summary>
        int Visible
        {
            // The getter and the setter below carry the same DispId. IDispatch tells a property
            // read from a property write by the invoke flags, not by a separate id.
            [global::System.Runtime.InteropServices.DispIdAttribute(1610678280)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            get;
            
            // The setter's incoming value is marked In, so it travels only toward the server.
            // Reading the property back goes through the getter's separate property-get call.
            [global::System.Runtime.InteropServices.DispIdAttribute(1610678280)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Returns its value through an out object marshaled as Struct, which for object means a
        /// VARIANT. The caller supplies no input in pdata. After the call, pdata holds the managed
        /// conversion of whatever VARIANT the server returned, such as a boxed number, a string or
        /// an array.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678282)]
        void GetWorkspaceData([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Workspace, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pdata);
        
        /// <summary>
        /// Write counterpart of GetWorkspaceData: data is an In object marshaled as a VARIANT. A
        /// managed value such as a double or a string is converted to the matching VARIANT type
        /// before the server receives it, and nothing is written back to the caller.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678283)]
        void PutWorkspaceData([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Workspace, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object data);
        
        /// <summary>
        /// Takes a function name in bstrName, an int nargout, an out VARIANT pvarArgOut for
        /// results, then 32 positional arguments arg1 to arg32, each an In VARIANT marked Optional.
        /// Because those parameters are optional, a C# caller can stop after the arguments it
        /// needs. For example, Feval(name, 1, out result, x, y) fills arg1 and arg2, omits arg3 to
        /// arg32, and reads whatever comes back from result. At most 32 arguments fit in one call.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678284)]
        void Feval([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrName, [global::System.Runtime.InteropServices.InAttribute()] int nargout, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pvarArgOut, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg1, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg2, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg3, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg4, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg5, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg6, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg7, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg8, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg9, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg10, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg11, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg12, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg13, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg14, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg15, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg16, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg17, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg18, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg19, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg20, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg21, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg22, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg23, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg24, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg25, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg26, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg27, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg28, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg29, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg30, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg31, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] [global::System.Runtime.InteropServices.OptionalAttribute()] object arg32);
        
        /// <summary>
        /// Takes the same Name and Workspace pair as GetWorkspaceData but returns the VARIANT as
        /// the method result instead of through an out parameter, so it can be used directly in an
        /// expression. The caller still has to cast or inspect the returned object to learn its
        /// type.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678285)]
        object GetVariable([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Workspace);
    }
}
