using System.IO;

namespace SignalStudio.Framework
{
    /// <summary>
    /// Service to apply the themes and get resources.
    /// </summary>
    public interface IResourceManager
    {
        /// <summary>
        /// Returns a stream for a resource.
        /// </summary>
        /// <param name="resourceUri">
        /// The resource's uri.  
        /// </param>
        /// <returns>
        /// A stream.
        /// </returns>
        Stream GetStream(string resourceUri);

        /// <summary>
        /// Returns a stream for a resource.
        /// </summary>
        /// <param name="relativeUri">
        /// Uri to resource relative to the assembly root
        /// </param>
        /// <param name="assemblyName">
        /// Name of the Assembly
        /// </param>
        /// <returns>
        /// A stream.
        /// </returns>
        Stream GetStream(string relativeUri, string assemblyName);

        /// <summary>
        /// Returns a bitmap image for a resource.
        /// </summary>
        /// <param name="relativeUri">
        /// Uri to resource relative to the assembly root.
        /// </param>
        /// <param name="assemblyName">
        /// Name of the assembly.
        /// </param>
        /// <returns>
        /// A <see cref="BitmapImage"/>.
        /// </returns>
        System.Windows.Media.Imaging.BitmapImage GetBitmap(string relativeUri, string assemblyName);

        /// <summary>
        /// Returns a bitmap image for a resource.
        /// </summary>
        /// <param name="relativeUri">
        /// Uri to resource without the preceding '/'.
        /// </param>
        /// <returns>
        /// A <see cref="BitmapImage"/>.
        /// </returns>
        System.Windows.Media.Imaging.BitmapImage GetBitmap(string relativeUri);
    }
}
