/*
 * Plain holders for ACP measurement settings: averaging, one adjacent offset, the reference power
 * choice and one carrier. Each is filled by a constructor or a Configure method that overwrites a
 * fixed set of public fields at once. Only AcpOffsetSetting's OffsetFreqState, IntegBW and
 * OffsetFreq properties raise PropertyChanged when set. The other classes raise the event only
 * when OnPropertyChanged is called directly.
 */
using System.ComponentModel;
namespace SignalStudio.Measurements.ACP
{
    /// <summary>
    /// AverageOrHold
    /// </summary>
    public class AvgOrHoldSetting
    {
        /// <summary>
        /// The parameterless constructor leaves AvgState at the enum's default value with a count
        /// of 10; both other members overwrite the state and count together.
        /// </summary>
        public ParameterOnOff AvgState;

        public int AverageNumber = 10;
        public AvgOrHoldSetting()
        {
        }
        public AvgOrHoldSetting(ParameterOnOff state, int count)
        {
            AvgState = state;
            AverageNumber = count;
        }
        public void Configure(ParameterOnOff state, int num)
        {
            AvgState = state;
            AverageNumber = num;
        }
    }

    /// <summary>
    /// Adjacent channel setting
    /// </summary>
    public class AcpOffsetSetting:INotifyPropertyChanged
    {
        /// <summary>
        /// These three values sit behind notifying properties. AcpSettings reads them to decide
        /// which offsets are on and what frequency and bandwidth to report, so a change is visible
        /// to any listener.
        /// </summary>
        private ParameterOnOff offsetFreqState;
        private double integBW;
        private double offsetFreq;

        public string OffsetName;
        public int OffsetIndex;
        public ParameterAutoManual ResBWMode;
        public FilterTypeSetting FilterType;
        public FilterBWSetting FilterBW;
        public ParameterAutoManual VideoBWMode;
        public double AbsLimit;
        public double RelLimitCar;
        public double RelLimitPsd;
        public CarrierOffsetMethod Method;
        public OffsetFreqDefine OffsetFreqDefine;

        /// <summary>
        /// Field defaults that the limit-oriented constructor and Configure overload leave
        /// untouched; only the full Configure overload sets ResBW and VideoBW.
        /// </summary>
        public double ResBW = 220000;
        public double VideoBW = 22000;
        public FailMask FailMask = FailMask.Relative;
        public OffsetSide OffsetSide = OffsetSide.Both;
        public double FilterAlpha = 0.22;

        /// <summary>
        /// Turns the bool state into On or Off. The mask is always assigned, so the field's
        /// Relative initializer never survives construction; the parameter defaults to Absolute.
        /// Resolution, video, filter and method fields keep their initial values.
        /// </summary>
        public AcpOffsetSetting(string name, int index, bool state, double offsetFreq, double integBW,
            double carRelLimit, double psdRelLimit, double alimit = 0.0, FailMask mask = FailMask.Absolute,
            OffsetFreqDefine offsetFreqDefine = OffsetFreqDefine.CenterToCenter, OffsetSide offsetSide = OffsetSide.Both)
        {
            OffsetName = name;
            OffsetIndex = index;
            this.OffsetFreqState = state ? ParameterOnOff.On : ParameterOnOff.Off;
            this.OffsetFreq = offsetFreq;
            this.IntegBW = integBW;
            this.RelLimitCar = carRelLimit;
            this.RelLimitPsd = psdRelLimit;
            this.AbsLimit = alimit;
            this.FailMask = mask;
            this.OffsetFreqDefine = offsetFreqDefine;
            this.OffsetSide = offsetSide;
        }

        /// <summary>
        /// Updates the same values as the constructor except the name and index, leaving bandwidth,
        /// filter and method fields as they were.
        /// </summary>
        public void Configure(bool state, double offsetFreq, double integBW,
            double carRelLimit, double psdRelLimit, double alimit = 0.0, FailMask mask = FailMask.Absolute,
             OffsetFreqDefine offsetFreqDefine = OffsetFreqDefine.CenterToCenter, OffsetSide offsetSide = OffsetSide.Both)
        {
            this.OffsetFreqState = state ? ParameterOnOff.On : ParameterOnOff.Off;
            this.OffsetFreq = offsetFreq;
            this.IntegBW = integBW;
            this.RelLimitCar = carRelLimit;
            this.RelLimitPsd = psdRelLimit;
            this.AbsLimit = alimit;
            this.FailMask = mask;
            this.OffsetFreqDefine = offsetFreqDefine;
            this.OffsetSide = offsetSide;
        }

        /// <summary>
        /// Sets everything except the on/off state, name, index and FilterAlpha, so turning an
        /// offset on or off still needs OffsetFreqState or the other Configure overload.
        /// </summary>
        public void Configure(double offsetFreq, double integBW, double alimit, double crlimit, double prlimit,
            FailMask mask, ParameterAutoManual resBWMode, double rbw, FilterTypeSetting filterType,
            FilterBWSetting filterBW, ParameterAutoManual videoBWMode, double vbw, OffsetSide offsetSide = OffsetSide.Both,
            CarrierOffsetMethod method = CarrierOffsetMethod.IntegBW, OffsetFreqDefine offsetFreqDefine = OffsetFreqDefine.CenterToCenter)
        {
            this.OffsetFreq = offsetFreq;
            this.IntegBW = integBW;
            this.ResBW = rbw;
            this.VideoBW = vbw;
            this.ResBWMode = resBWMode;
            this.VideoBWMode = videoBWMode;
            this.FilterBW = filterBW;
            this.FilterType = filterType;
            this.RelLimitCar = crlimit;
            this.RelLimitPsd = prlimit;
            this.AbsLimit = alimit;
            this.FailMask = mask;
            this.OffsetSide = offsetSide;
            this.Method = method;
            this.OffsetFreqDefine = offsetFreqDefine;
        }

        public ParameterOnOff OffsetFreqState
        {
            set
            {
                offsetFreqState = value;
                this.OnPropertyChanged("OffsetFreqState");
            }
            get
            {
                return offsetFreqState;
            }
        }

        public double IntegBW
        {
            set
            {
                integBW = value;
                this.OnPropertyChanged("IntegBW");
            }
            get
            {
                return integBW;
            }
        }

        public double OffsetFreq
        {
            set
            {
                offsetFreq = value;
                this.OnPropertyChanged("OffsetFreq");
            }
            get
            {
                return offsetFreq;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>        
        /// OnPropertyChanged      
        /// </summary>        
        /// <param name="propertyName">propertyName</param>        
        public void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Set reference carrier power
    /// </summary>
    public class AcpPowerRefSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Configure overwrites all five fields together; nothing raises PropertyChanged.
        /// </summary>
        public MeasType MeasType;
        public ParameterAutoManual TotalPowerMode;
        public double TotalPower;

        public ParameterAutoManual PsdMode;
        public double PSD;

        public AcpPowerRefSetting()
        {
        }

        public void Configure(MeasType measType, ParameterAutoManual totalPowerMode, double totalPower,
                    ParameterAutoManual psdMode, double psd)
        {
            this.MeasType = measType;
            this.TotalPowerMode = totalPowerMode;
            this.TotalPower = totalPower;
            this.PsdMode = psdMode;
            this.PSD = psd;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>        
        /// OnPropertyChanged      
        /// </summary> 
        /// <param name="propertyName">propertyName</param>        
        public void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Tx Channel Setting
    /// </summary>
    public class AcpCarrierSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults: carrier index 1, 5 MHz spacing, 2 MHz measure bandwidth and a filter alpha of
        /// 0.22, all overwritten together by Configure.
        /// </summary>
        public int CarrierIndex = 1;
        public ParameterOnOff CarrierPowerPresent;
        public double CarrierSpacing =5e6;
        public double MeasureBandwidth=2e6;
        public CarrierOffsetMethod Method;
        public double FilterAlpha = 0.22;

        public AcpCarrierSetting()
        {
        }
        
        public void Configure(int carrierIndex, ParameterOnOff carrierPowerPresent, double carrierSpacing,
                            double measureBandwidth, CarrierOffsetMethod method,double alpha)
        {
            this.CarrierIndex = carrierIndex;
            this.CarrierPowerPresent = carrierPowerPresent;
            this.CarrierSpacing = carrierSpacing;
            this.MeasureBandwidth = measureBandwidth;
            this.Method = method;
            this.FilterAlpha = alpha;
        }

        /// <summary>        
        /// PropertyChanged      
        /// </summary> 
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>        
        /// OnPropertyChanged      
        /// </summary> 
        /// <param name="propertyName">propertyName</param>    
        public void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
