using System.IO;

namespace SignalStudio.Engine
{
    public static class Tools
    {
        /// <summary>
        /// Writes the bytes to a file, replacing it.
        /// </summary>
        public static void DumpBin(string fileName, byte[] data) => File.WriteAllBytes(fileName, data);
    }
}
