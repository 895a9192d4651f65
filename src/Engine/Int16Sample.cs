namespace SignalStudio.Engine
{
    /// <summary>
    /// A 16-bit sample and its two bytes, high byte first as instruments store them.
    /// </summary>
    public struct Int16Sample
    {
        public short Value { get; set; }

        public byte HighByte
        {
            get { return (byte)(Value >> 8); }
            set { Value = (short)((Value & 0xFF) | (value << 8)); }
        }

        public byte LowByte
        {
            get { return (byte)Value; }
            set { Value = (short)((Value & 0xFF00) | value); }
        }
    }
}
