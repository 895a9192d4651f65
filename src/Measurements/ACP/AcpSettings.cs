/*
 * Collects the ACP measurement settings: averaging, reference type, limit test and noise
 * correction switches, the carrier setup, and six offset slots named A to F. Both Configure
 * overloads fill the carrier setup and then every offset slot, creating a slot where it is null
 * and reconfiguring it otherwise. The Get methods turn the slots into the forms the measurement
 * side reads: comma-joined strings with 0 for slots that are off, arrays holding only the slots
 * that are on, and X-suffixed arrays covering every slot whatever its state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace SignalStudio.Measurements.ACP
{
    public class AcpSettings : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        /// <summary>
        /// Explicit accessors over a private delegate; OnPropertyChanged invokes it only when a
        /// handler is attached.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        
        #region Fields
        public AverageMode AvgMode;			// Average Mode
        public AvgOrHoldSetting AvgOrHoldNum = new AvgOrHoldSetting(ParameterOnOff.On, 10);	// (Source, Type), Average and Count

        public MeasType MeasType;		// Total reference power/PSD
        public PSDRefUnit PSDRef;		// PSD: carrier/hz /dbc;

        public ParameterOnOff LimitTest = ParameterOnOff.Off;

        public ParameterOnOff NoiseCorrection = ParameterOnOff.Off;

        public AcpCarrierSetupSetting CarrierSetup = new AcpCarrierSetupSetting();

        public AcpMeasMethod MeasMethod;

        /// <summary>
        /// The Configure loops run to this value, while the names and the slots built by the
        /// constructor number six, so a larger value would index past them.
        /// </summary>
        public static int MaxOffsetCount = 6;
        private static string[] OffsetName = new string[] { "A", "B", "C", "D", "E", "F" };

        #endregion

        public AcpSettings()
        {
            // By default only slot A is on, at a 3 MHz offset with a 2 MHz band and relative
            // limits of -45 and -28.87. B is off with limits of -60 and -43.87. C to F are off
            // with zero offsets and limits.
            Offsets = new AcpOffsetSetting[]{
            new AcpOffsetSetting(OffsetName[0], 0, true,  3e6, 2e6, -45.0, -28.87, 0, FailMask.Absolute, OffsetFreqDefine.CenterToCenter, OffsetSide.Both),
            new AcpOffsetSetting(OffsetName[1], 1, false, 0, 2e6, -60.0, -43.87, 0, FailMask.Absolute, OffsetFreqDefine.CenterToCenter, OffsetSide.Both),
            new AcpOffsetSetting(OffsetName[2], 2, false, 0, 2e6, 0, 0, 0, FailMask.Absolute, OffsetFreqDefine.CenterToCenter, OffsetSide.Both),
            new AcpOffsetSetting(OffsetName[3], 3, false, 0, 2e6, 0, 0, 0, FailMask.Absolute, OffsetFreqDefine.CenterToCenter, OffsetSide.Both),
            new AcpOffsetSetting(OffsetName[4], 4, false, 0, 2e6, 0, 0, 0, FailMask.Absolute, OffsetFreqDefine.CenterToCenter, OffsetSide.Both),
            new AcpOffsetSetting(OffsetName[5], 5, false, 0, 2e6, 0, 0, 0, FailMask.Absolute, OffsetFreqDefine.CenterToCenter, OffsetSide.Both)
            };
        }

        public void Configure(int carrierCount, double measureBandwidth, double carrierSpace, int offsetCount, double offsetFreq, double integBW)
        {
            if (CarrierSetup == null)
                CarrierSetup = new AcpCarrierSetupSetting();
            // This overload first resets the shared carrier-setup values, passing Auto modes and
            // MeasType.TotalPowerRef, and then sets the carriers as on with the IntegBW method and
            // an alpha of 0.22.
            CarrierSetup.ConfigureCommon(
                ParameterAutoManual.Auto, 1,
                ParameterAutoManual.Auto, 0,
                MeasType.TotalPowerRef,
                ParameterAutoManual.Auto, 0,
                ParameterAutoManual.Auto, 0);
            CarrierSetup.ConfigureCarriers(carrierCount, ParameterOnOff.On, carrierSpace, measureBandwidth, CarrierOffsetMethod.IntegBW, 0.22);

            // Configure Measurement Offset
            for (int offsetIndex = 0; offsetIndex < MaxOffsetCount; ++offsetIndex)
            {
                // The first offsetCount slots are switched on and the rest off, with limits
                // cleared. Frequencies are multiples of offsetFreq; for example, 5 MHz gives A 5
                // MHz, B 10 MHz, up to F 30 MHz. A count of six or more turns on all of them.
                bool offsetState = offsetIndex < offsetCount;
                if (Offsets[offsetIndex] == null)
                    Offsets[offsetIndex] = new AcpOffsetSetting(OffsetName[offsetIndex], offsetIndex, offsetState, offsetFreq * (offsetIndex + 1), integBW, 0, 0, 0, FailMask.Absolute, OffsetFreqDefine.CenterToCenter, OffsetSide.Both);
                else
                    Offsets[offsetIndex].Configure(offsetState, offsetFreq * (offsetIndex + 1), integBW, 0, 0, 0, FailMask.Absolute, OffsetFreqDefine.CenterToCenter, OffsetSide.Both);
            }
        }

        /// <summary>
        /// Unlike the other overload, this one leaves the common carrier-setup values as they are.
        /// Every array must hold at least six entries, because each slot reads its own index; all
        /// slots share one frequency definition, and limits are cleared to 0.
        /// </summary>
        public void Configure(
            int carrierCount,
            double measureBandwidth,
            double carrierSpace,

            bool[] OffsetState,
            double[] offsetFreq,
            double[] integBW,
            OffsetFreqDefine offsetFreqDefine,
            OffsetSide[] offsetSides)
        {
            if (CarrierSetup == null)
                CarrierSetup = new AcpCarrierSetupSetting();
            CarrierSetup.ConfigureCarriers(carrierCount, ParameterOnOff.On, carrierSpace, measureBandwidth, CarrierOffsetMethod.IntegBW, 0.22);

            for (int offsetIndex = 0; offsetIndex < MaxOffsetCount; ++offsetIndex)
            {
                if (Offsets[offsetIndex] == null)
                    Offsets[offsetIndex] = new AcpOffsetSetting(OffsetName[offsetIndex], offsetIndex, OffsetState[offsetIndex], offsetFreq[offsetIndex], integBW[offsetIndex], 0, 0, 0, FailMask.Absolute, offsetFreqDefine, offsetSides[offsetIndex]);
                else
                    Offsets[offsetIndex].Configure(OffsetState[offsetIndex], offsetFreq[offsetIndex], integBW[offsetIndex], 0, 0, 0, FailMask.Absolute, offsetFreqDefine, offsetSides[offsetIndex]);
            }
        }

        public AcpOffsetSetting[] Offsets { get; set; }

        /// <summary>
        /// Gives one "1" or "0" per slot in slot order, joined by ", ". Each pass appends at least
        /// one character, so the separator starts from the second slot. Null slots count as off.
        /// The defaults give "1, 0, 0, 0, 0, 0".
        /// </summary>
        public string GetOffsetStates()
        {
            string statesStr = "";
            foreach (AcpOffsetSetting offset in Offsets)
            {
                if (string.IsNullOrEmpty(statesStr) == false)
                    statesStr += ", ";
                if (offset != null && offset.OffsetFreqState == ParameterOnOff.On)
                    statesStr += "1";
                else
                    statesStr += "0";
            }
            return statesStr;
        }

        /// <summary>
        /// Gives the bandwidth of slots that are on and "0" for the rest. The defaults give
        /// "2000000, 0, 0, 0, 0, 0". Numbers are formatted with the invariant culture.
        /// </summary>
        public string GetOffsetBWs()
        {
            string bwStr = "";
            foreach (AcpOffsetSetting offset in Offsets)
            {
                if (string.IsNullOrEmpty(bwStr) == false)
                    bwStr += ", ";
                if (offset != null && offset.OffsetFreqState == ParameterOnOff.On)
                    bwStr += offset.IntegBW.ToString(CultureInfo.InvariantCulture);
                else
                    bwStr += "0";
            }
            return bwStr;
        }

        /// <summary>
        /// Same pattern for offset frequencies, using the invariant culture; the defaults give
        /// "3000000, 0, 0, 0, 0, 0".
        /// </summary>
        public string GetOffsetFreq()
        {
            string FreqStr = "";
            foreach (AcpOffsetSetting offset in Offsets)
            {
                if (string.IsNullOrEmpty(FreqStr) == false)
                    FreqStr += ", ";
                if (offset != null && offset.OffsetFreqState == ParameterOnOff.On)
                    FreqStr += offset.OffsetFreq.ToString(CultureInfo.InvariantCulture);
                else
                    FreqStr += "0";
            }
            return FreqStr;
        }

        /// <summary>
        /// Returns the frequencies of the slots that are on, in slot order, or null when none are
        /// on. The lazy query is run once to count and again to fill the array.
        /// </summary>
        public double[] GetOffsetsFreqs()
        {
            var onOffsets = GetOnOffsets();
            if (onOffsets != null && onOffsets.Count() != 0)
            {
                double[] freqs = new double[onOffsets.Count()];
                int i = 0;
                foreach (var item in onOffsets)
                {
                    freqs[i++] = item.OffsetFreq;
                }
                return freqs;
            }
            else
                return null;
        }

        /// <summary>
        /// Same as GetOffsetsFreqs but for bandwidths; the defaults give a single 2000000.
        /// </summary>
        public double[] GetOffsetsBWs()
        {
            var onOffsets = GetOnOffsets();
            if (onOffsets != null && onOffsets.Count() != 0)
            {
                double[] bws = new double[onOffsets.Count()];
                int i = 0;
                foreach (var item in onOffsets)
                {
                    bws[i++] = item.IntegBW;
                }
                return bws;
            }
            else
                return null;
        }

        /// <summary>
        /// The X variants copy one value per slot whatever its state, returning null only for an
        /// empty array. Unlike the string methods, a null slot throws here.
        /// </summary>
        public double[] GetOffsetsFreqsX()
        {
            if (Offsets.Length == 0)
                return null;
            double[] freqs = new double[Offsets.Length];
            int count = 0;
            foreach (AcpOffsetSetting offset in Offsets)
            {
                freqs[count] = offset.OffsetFreq;
                ++count;
            }
            return freqs;
        }

        public double[] GetOffsetsBWsX()
        {
            if (Offsets.Length == 0)
                return null;
            double[] bws = new double[Offsets.Length];
            int count = 0;
            foreach (AcpOffsetSetting offset in Offsets)
            {
                bws[count] = offset.IntegBW;
                ++count;
            }
            return bws;
        }

        public ParameterOnOff[] GetOffsetsStatesX()
        {
            if (Offsets.Length == 0)
                return null;
            ParameterOnOff[] states = new ParameterOnOff[Offsets.Length];
            int count = 0;
            foreach (AcpOffsetSetting offset in Offsets)
            {
                states[count] = offset.OffsetFreqState;
                ++count;
            }
            return states;
        }

        public OffsetSide[] GetOffsetSidesX()
        {
            if (Offsets.Length == 0)
                return null;
            OffsetSide[] states = new OffsetSide[Offsets.Length];
            int count = 0;
            foreach (AcpOffsetSetting offset in Offsets)
            {
                states[count] = offset.OffsetSide;
                ++count;
            }
            return states;
        }

        public OffsetFreqDefine[] GetOffsetFreqDefinesX()
        {
            if (Offsets.Length == 0)
                return null;
            OffsetFreqDefine[] states = new OffsetFreqDefine[Offsets.Length];
            int count = 0;
            foreach (AcpOffsetSetting offset in Offsets)
            {
                states[count] = offset.OffsetFreqDefine;
                ++count;
            }
            return states;
        }

        /// <summary>
        /// Reads only the first carrier's measure bandwidth.
        /// </summary>
        public double GetCarriersBW()
        {
            return CarrierSetup.Carriers[0].MeasureBandwidth;
        }

        /// <summary>
        /// A deferred query: each index is mapped through OffsetStateON and the nulls are dropped.
        /// It reads Offsets when enumerated, not when this method is called.
        /// </summary>
        public IEnumerable<AcpOffsetSetting> GetOnOffsets()
        {
            var OffsetOns = from offset in Enumerable.Range(0, Offsets.Length)
                            select OffsetStateON(offset) into pool
                            where pool != null
                            select pool;
            return OffsetOns;
        }

        /// <summary>
        /// A slot counts only when it exists and its state is On; anything else gives null, which
        /// GetOnOffsets filters out.
        /// </summary>
        private AcpOffsetSetting OffsetStateON(int offsetindex)
        {
            if (Offsets[offsetindex] == null || Offsets[offsetindex].OffsetFreqState != ParameterOnOff.On)
                return null;
            else
                return Offsets[offsetindex];
        }
    }
}
