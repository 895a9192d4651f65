namespace SignalStudio
{
    /// <summary>
    /// The settings of one instrument and the driver that talks to it.
    /// </summary>
    public class InstrumentModel : ModelBase
    {
        public Setting<string> AddressSetting = NewSetting("Address", string.Empty);

        /// <summary>
        /// Not shown in the settings grid; its PropertyChanged tells views about connection
        /// changes.
        /// </summary>
        public Setting<bool> IsConnectedSetting = new Setting<bool> { Name = "IsConnected", DisplayName = "Connected", Visible = false }.Init(false);

        public Instrument Driver { get; set; }

        public string Address
        {
            get { return AddressSetting.Value; }
            set { AddressSetting.Value = value; }
        }

        public bool IsConnected
        {
            get { return IsConnectedSetting.Value; }
            set { IsConnectedSetting.Value = value; }
        }

        /// <summary>
        /// Connects through the given driver, or through this model's own one at Address when
        /// none is given. The own driver's HardwareResource then tells what answered.
        /// </summary>
        public virtual void Connect(Instrument driver)
        {
            if (driver == null)
            {
                driver = Driver;
                driver.Address = Address;
            }

            // The driver tells the application's log why it cannot connect.
            driver.Log = Ancestor<ApplicationBase>()?.Log ?? driver.Log;

            var resource = (Driver ?? driver).HardwareResource;
            resource.UpdateConnection(driver);
            IsConnected = resource.Connected;
        }
    }
}
