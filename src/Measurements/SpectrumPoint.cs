/*
 * Pairs a spectrum value with its index, which is a double and may be fractional.
 */
using System;

namespace SignalStudio.Measurements
{
    public struct SpectrumPoint
    {
        public double Value { get; set; }
        public double Index { get; set; }
    }
}
