namespace SignalStudio.Properties
{
    /// <summary>
    /// Settings added beside the generated part.
    /// </summary>
    internal sealed partial class Settings
    {
        /// <summary>
        /// The interactive I/O tool, a host program that Instrument.StartInteractiveIO starts.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("InteractiveIO.exe")]
        public string InteractiveIOPath
        {
            get { return (string)this["InteractiveIOPath"]; }
        }
    }
}
