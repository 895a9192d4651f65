using System;

namespace SignalStudio.Engine
{
    public abstract class ComplexFilter
    {
        public abstract void Do(Complex[] input, Complex[] output);
    }

    public class WrappedFilter : ComplexFilter
    {
        public WrappedFilter(double[] c)
        {
        }

        public override void Do(Complex[] input, Complex[] output) => throw new NotImplementedException();
    }

    public class UnDelayedFilter : ComplexFilter
    {
        public UnDelayedFilter(double[] c)
        {
        }

        public override void Do(Complex[] input, Complex[] output) => throw new NotImplementedException();
    }
}
