namespace SignalStudio.Engine
{
    /// <summary>
    /// What MarkerBuilder puts on a marker.
    /// </summary>
    public enum MarkerMappingEnum
    {
        None,
        Alc,
        Pulse,
        AllZero,
        AllOne,
        UserDefined
    }

    /// <summary>
    /// The kind of waveform a MarkerBuilder works on: None for a waveform from a file, Signal and MC
    /// for generated ones.
    /// </summary>
    public enum WaveformType
    {
        None,
        Signal,
        MC
    }
}
