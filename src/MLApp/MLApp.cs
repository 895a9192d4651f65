namespace MLApp
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The engine's coclass interface, in the interop style of DIMLApp: it adds no members and shares
    /// DIMLApp's GUID. The coclass itself is found at run time by its ProgID.
    /// </summary>
    [ComImport]
    [Guid("669CEC93-6E22-11CF-A4D6-00A024583C19")]
    [CoClass(typeof(object))]
    public interface MLApp : DIMLApp
    {
    }
}
