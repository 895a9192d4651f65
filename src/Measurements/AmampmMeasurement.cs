/*
 * Computes AM/AM and AM/PM values plus a delta EVM from an output signal and its reference, and
 * defines the result containers that carry these and other measurement results. Run checks that
 * both sample arrays exist and have the same length. It applies AmplitudeCompensation to a second
 * array filled from the output and takes the delta EVM against the reference. It then walks the
 * samples pairwise through the nested DPD_AM_AM helper, which turns each pair into output power,
 * input power, gain and phase. The four result arrays are reallocated on every call, so references
 * taken earlier keep the previous run's values.
 */
using SignalStudio.Engine;
using System;

namespace SignalStudio.Measurements
{
    public class AmampmMeasurement : EngineBase
    {
        #region Members

        private Complex[] m_XRef;
        private Complex[] m_YSig;

        private double[] m_Phase;
        private double[] m_PowerRef;
        private double[] m_PowerSigOverPowerRef;
        private double[] m_PowerSig;

        /// <summary>
        /// delta EVM. 因为EVM匹配影响相位，因此要估计不使用Amplitude compensation时EVM指标
        /// </summary>
        private double m_DeltaEvm;

        #endregion

        #region public Properties

        public Complex[] XRef { get { return m_XRef; } set { m_XRef = value; } }
        public Complex[] YSig { get { return m_YSig; } set { m_YSig = value; } }

        public double[] Phase { get { return m_Phase; } set { m_Phase = value; } }
        public double[] PowerRef { get { return m_PowerRef; } set { m_PowerRef = value; } }
        public double[] PowerSigOverPowerRef { get { return m_PowerSigOverPowerRef; } set { m_PowerSigOverPowerRef = value; } }
        public double[] PowerSig { get { return m_PowerSig; } set { m_PowerSig = value; } }
        public double DeltaEvm { get { return m_DeltaEvm; } set { m_DeltaEvm = value; } }
        #endregion

        public AmampmMeasurement()
        {
        }


        #region Public Methods

        public override void Run(Connection connection = null)
        {
            // A length mismatch is reported with the same ArgumentNullException as a null array,
            // so callers cannot tell the two cases apart by exception type.
            if (m_YSig == null || m_XRef == null || m_YSig.Length != m_XRef.Length)
            {
                throw new ArgumentNullException("Invalide Parameter in AmampmMeasurement.Measure");
            }

            // estimate the reference signal that aligned in mag and phase with output signal.
            Complex[] X = new Complex[m_YSig.Length];
            // The output samples go into a separate array because AmplitudeCompensation.Run takes
            // it by ref, while the per-sample loop below still reads m_YSig.
            Array.Copy(m_YSig, X, m_YSig.Length);
            AmplitudeCompensation.Run(ref X, m_XRef);
            // The delta EVM is computed from the reference and the compensated array; the AM/AM
            // and AM/PM values below use the uncompensated output instead.
            m_DeltaEvm = StaticMethods.CalculateDeltaEvm(m_XRef, X, 0);

            // calculate am/am and am/pm
            int len = m_YSig.Length;
            m_PowerSigOverPowerRef = new double[len];
            m_Phase = new double[len];
            m_PowerRef = new double[len];
            m_PowerSig = new double[len];

            // One helper instance is reused for all samples, and each Run overwrites its
            // properties, so they are read into the arrays before the next iteration.
            DPD_AM_AM amamAmpm = new DPD_AM_AM();
            for (int i = 0; i < len; ++i)
            {
                amamAmpm.Run(m_YSig[i], m_XRef[i]);
                m_PowerSig[i] = amamAmpm.Pout;
                m_PowerRef[i] = amamAmpm.Pin;
                m_PowerSigOverPowerRef[i] = amamAmpm.PoutOverPin;
                m_Phase[i] = amamAmpm.Phase;
            }
        }

        /// <summary>
        /// AM/AM and AM/PM to make a DPD table for PA simulation
        /// </summary>
        class DPD_AM_AM
        {
            /// <summary>
            /// Nested helper: Run turns one output/input sample pair into powers and gain in log
            /// units and phase in degrees, and stores a -100 sentinel where a value is too small to
            /// take a logarithm.
            /// </summary>
            public double Pin { get; private set; }
            public double Pout { get; private set; }
            public double PoutOverPin { get; private set; }
            public double Phase { get; private set; }

            public void Run(Complex OutputSig, Complex InputSig)
            {
                double Po = OutputSig.MagnitudeSquared;
                double Pi = InputSig.MagnitudeSquared;
                double gain;
                double phase;

                // Adding 1e-30 to the input keeps the division defined when the input sample is
                // exactly zero.
                Complex G = OutputSig / (InputSig + 1e-30);
                // Atan2 returns radians in (-π, π], so the phase falls in (-180, 180] degrees; for
                // example, G = 0 + 1j gives 90.
                phase = Math.Atan2(G.Imaginary, G.Real) / Math.PI * 180.0;

                // pin < -60dbm 时，AMAM and AMPM nonsense
                if (Po < 1e-10)
                {
                    // An output power below 1e-10 sets all three power values to -100 and the
                    // phase to 0, and returns before any logarithm is taken.
                    Pout = -100;
                    PoutOverPin = -100;
                    Pin = -100;
                    Phase = 0;
                    return;
                }
                Phase = phase;
                // The gain is the linear power ratio taken before the division by 100 below, so
                // that scaling does not affect it; Po = 4 and Pi = 1 give 4, stored later as
                // 10·log10(4) ≈ 6.02.
                gain = Po / Pi;
                // After this scaling, 30 + 10·log10 has the watts-to-dBm form; Po = 1 becomes 0.01
                // and yields 30 − 20 = 10.
                Po /= 100;
                // The threshold is tested again after scaling, so an output power of 5e-9 passes
                // the first check but becomes 5e-11 here; Pout is then -100 while Phase and
                // PoutOverPin keep normal values.
                if (Po < 1e-10)
                {
                    Pout = -100;
                }
                else
                {
                    Pout = 30 + 10 * Math.Log10(Po);
                }
                // The input power gets the same scaling and -100 floor as the output power, so Pi
                // = 1 likewise gives 10.
                Pi /= 100;
                if (Pi < 1e-10)
                {
                    Pin = -100;
                }
                else
                {
                    Pin = 30 + 10 * Math.Log10(Pi);
                }
                // A gain below 1e-10 maps to -100; otherwise it is expressed as 10·log10 of the
                // ratio, without the 30 offset.
                if (gain < 1e-10)
                {
                    PoutOverPin = -100;
                }
                else
                {
                    PoutOverPin = 10 * Math.Log10(gain);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Aggregates the results of one measurement; the constructor creates only AcpResult, so the
    /// power, sync and AM/AM results stay null until assigned.
    /// </summary>
    public class MeasurmentResult
    {
        public bool IsResultsValid;
        public PowerAjustResult PowerAjustResult;
        public SyncAjustResult SyncAjustResult;
        public AmamAmpmDeltaEvmResult AmResult;
        public Measurements.ACP.AcpMeasurmentResult AcpResult;
        /// <summary>
        /// Starts at double.MinValue, below any finite reading, rather than at 0.
        /// </summary>
        private double peakPower = double.MinValue;
        public double PeakPower
        {
            get
            {
                return peakPower;
            }
            set
            {
                peakPower = value;
            }
        }

        public MeasurmentResult()
        {
            AcpResult = new ACP.AcpMeasurmentResult();
        }
    }

    public class PowerAjustResult
    {
        public bool IsResultsValid;
        public double Proportion;
        public double[] iPowerAdjuestedSig;
        public double[] qPowerAdjuestedSig;

        /// <summary>
        /// The constructor sets the same values the fields would get by default, leaving both
        /// signal arrays null and the result invalid.
        /// </summary>
        public PowerAjustResult()
        {
            IsResultsValid = false;
            Proportion = 0;
            iPowerAdjuestedSig = null;
            qPowerAdjuestedSig = null;
        }
    }

    public class SyncAjustResult
    {
        public bool IsResultsValid;     //if sisig and siref is adjusted by delay;
        public bool IsSynced;    //if sync is successful
        public bool IsCausal;    //if delay of sisig and siref is directive
        public int RawSyncIndex;
        public double RawSyncPeakCorr; //largest correlation when sync
        public bool IsAdjusted;
        public double[] iSyncSignal;
        public double[] qSyncSignal;
        public double[] iSyncRef;
        public double[] qSyncRef;
        public double DelayAdjustValue;
        public Complex DelayAdjustCorr;

        public SyncAjustResult()
        {
            IsResultsValid = false;
            IsCausal = false;
            iSyncSignal = null;
            qSyncSignal = null;
            iSyncRef = null;
            qSyncRef = null;
            // DelayAdjustCorr starts at 1 + 0j, the neutral complex factor, rather than a default
            // value; IsSynced, IsAdjusted, RawSyncIndex, RawSyncPeakCorr and DelayAdjustValue keep
            // their language defaults.
            DelayAdjustCorr = new Complex(1, 0);
        }
    }

    public class AmamAmpmDeltaEvmResult
    {
        public bool IsResultsValid;
        public bool IsNew;
        public double[] PowerSigOverPowerRef;
        public double[] Phase;
        public double[] PowerRef;
        public double[] PowerSig;
        public double DeltaEvm;  //difference of EVM before and after amplitude adjust phase

        public bool IsCurveAvailable;
        //if delay is successful then the results below are used for calculation
        public double[] AmamPolys;
        public double[] AmpmPolys;
        public double[] CurvePowerSigOverPowerRef;
        public double[] CurvePhase;
        public double[] CurvePowerRef;
        public double[] CurvePowerSig;

        public AmamAmpmDeltaEvmResult()
        {
            // A fresh result is marked new and invalid, with DeltaEvm set to 1 and every array
            // null until a measurement fills them.
            IsNew = true;
            IsResultsValid = false;
            PowerSigOverPowerRef = null;
            Phase = null;
            PowerRef = null;
            PowerSig = null;
            DeltaEvm = 1;

            IsCurveAvailable = false;
            CurvePowerSigOverPowerRef = null;
            CurvePhase = null;
            CurvePowerRef = null;
            CurvePowerSig = null;
            AmamPolys = null;
            AmpmPolys = null;
        }

        /// <summary>
        /// Copy assigns the array references rather than cloning them, so afterwards both objects
        /// share the same arrays and an element changed through one is seen by the other; a null
        /// source leaves this object unchanged.
        /// </summary>
        public void Copy(AmamAmpmDeltaEvmResult src)
        {
            if (src == null)
                return;
            IsResultsValid = src.IsResultsValid;
            IsNew = src.IsNew;
            DeltaEvm = src.DeltaEvm;
            PowerSigOverPowerRef = src.PowerSigOverPowerRef;
            Phase = src.Phase;
            PowerRef = src.PowerRef;
            PowerSig = src.PowerSig;

            IsCurveAvailable = src.IsCurveAvailable;
            CurvePowerSigOverPowerRef = src.CurvePowerSigOverPowerRef;
            CurvePhase = src.CurvePhase;
            CurvePowerRef = src.CurvePowerRef;
            CurvePowerSig = src.CurvePowerSig;
            AmamPolys = src.AmamPolys;
            AmpmPolys = src.AmpmPolys;
        }
    }
}
