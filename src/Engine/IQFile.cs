using System.Collections.Generic;

namespace SignalStudio.Engine
{
    /// <summary>
    /// A file of IQ samples.
    /// </summary>
    public abstract class IQFile
    {
        protected IQFile()
        {
            Log = new Log();
            Data = new Dictionary<string, object>();
        }

        /// <summary>
        /// Reads stop after this many samples; zero or less reads all.
        /// </summary>
        public long MaxNumberOfSamples { get; set; }

        public Log Log { get; set; }

        /// <summary>
        /// Values stored beside the samples, such as "XDelta", the sample spacing.
        /// </summary>
        public IDictionary<string, object> Data { get; private set; }

        public abstract IEnumerable<ComplexF> ReadComplex32();

        public abstract IEnumerable<Complex> ReadComplex64();

        public abstract void WriteComplex32(IEnumerable<ComplexF> data);

        public abstract void WriteComplex64(IEnumerable<Complex> data);
    }

    /// <summary>
    /// A file of real values.
    /// </summary>
    public abstract class DataFile
    {
        public abstract IEnumerable<float> ReadSingle();

        public abstract IEnumerable<double> ReadDouble();

        public abstract void WriteDouble(IEnumerable<double> data);
    }
}
