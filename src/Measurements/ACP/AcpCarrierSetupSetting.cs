/*
 * Holds the carrier setup for the ACP measurement: which carrier is the reference, the reference
 * frequency, a power-reference block and an array of per-carrier settings. ConfigureCommon fills
 * the reference fields and passes the power values on to AcpPowerRefSetting.Configure.
 * ConfigureCarriers rebuilds the carrier array and configures each entry by its index. The state
 * lives in public fields, so a change notification goes out only when a caller invokes
 * OnPropertyChanged.
 */
using System.ComponentModel;
namespace SignalStudio.Measurements.ACP
{
    public class AcpCarrierSetupSetting : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// The event is backed by the private delegate field through explicit add and remove
        /// accessors, so OnPropertyChanged can invoke the stored delegate directly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        public void OnPropertyChanged(string propertyName)
        {
            // Raising is skipped when no handler is attached, since invoking a null delegate would
            // throw.
            if (_propertyChanged != null)
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public ParameterAutoManual RefCarrierMode;	// reference carrier mode
        public int RefCarrier = 1;		// Carrier number
        public ParameterAutoManual RefCarrierFreqMode; // reference carrier frequency mode
        public double RefCarrierFreq = 1000000.0;	// Frequency in Hz
        /// <summary>
        /// Starts as a fresh instance; ConfigureCommon recreates it if it has been set to null.
        /// </summary>
        public AcpPowerRefSetting PowerRef = new AcpPowerRefSetting();

        #region Meas Carrier Setup Parameter
        public int CarrierCount = 1;		// number of carrier
        /// <summary>
        /// Defaults to one carrier, matching CarrierCount of 1; ConfigureCarriers keeps the two in
        /// step by replacing both.
        /// </summary>
        public AcpCarrierSetting[] Carriers = new AcpCarrierSetting[1] { new AcpCarrierSetting() };
        #endregion

        #region Methods
        public void ConfigureCommon(
            ParameterAutoManual refCarrierMode,
            int refCarrier,
            ParameterAutoManual refCarrierFreqMode,
            double refCarrierFreq,

            MeasType measType,
            ParameterAutoManual totalPowerMode,
            double totalPower,
            ParameterAutoManual psdMode,
            double psd)
        {
            RefCarrierMode = refCarrierMode;
            RefCarrier = refCarrier;
            RefCarrierFreqMode = refCarrierFreqMode;
            RefCarrierFreq = refCarrierFreq;
            if (PowerRef == null)
                PowerRef = new AcpPowerRefSetting();
            PowerRef.Configure(measType, totalPowerMode, totalPower, psdMode, psd);
        }

        public void ConfigureCarriers(int carCount, ParameterOnOff carrierPowerPresent, double carrierSpacing, double measureBandwidth, CarrierOffsetMethod method, double alpha)
        {
            CarrierCount = carCount;
            // The array is reallocated at the new size, so every slot starts null and earlier
            // carrier settings are dropped; a count of zero leaves an empty array.
            Carriers = new AcpCarrierSetting[carCount];
            for (int i = 0; i < carCount; ++i)
            {
                if (Carriers[i] == null)
                    Carriers[i] = new AcpCarrierSetting();
                // Each carrier gets its 0-based index along with the shared on/off flag, spacing,
                // bandwidth, offset method and alpha, so with carCount 3 the entries receive 0, 1
                // and 2.
                Carriers[i].Configure(i, carrierPowerPresent, carrierSpacing, measureBandwidth, method, alpha);
            }
        }
        #endregion
    }


}
