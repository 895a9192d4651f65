using System;

namespace SignalStudio.Engine
{
    public class Dft
    {
        public Dft()
        {
        }

        public Dft(int n)
        {
        }

        public void ForwardDFT(Complex[] input, Complex[] output, int n) => throw new NotImplementedException();

        public void InverseDFT(Complex[] input, Complex[] output, int n) => throw new NotImplementedException();

        public void InverseDFT(Complex[] input, Complex[] output, int n, bool scale) => throw new NotImplementedException();

        public static Complex[] DftShift(Complex[] x) => throw new NotImplementedException();
    }
}
