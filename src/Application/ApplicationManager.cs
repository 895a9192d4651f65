using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SignalStudio.Engine;

namespace SignalStudio
{
    /// <summary>
    /// The applications of the program, the services they share, and the settings files: plain
    /// XML of every hardware model's settings, nested models included, and of what is selected.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ApplicationManager : INotifyPropertyChanged
    {
        private const string RootName = "Settings";

        /// <summary>
        /// What the instruments report rather than what the user chose: not in settings files.
        /// </summary>
        private static readonly string[] RuntimeSettings = { "IsConnected", "Identity" };

        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly List<ApplicationBase> applications;
        private readonly WorkCounter settingsWork;

        [ImportingConstructor]
        public ApplicationManager([ImportMany] IEnumerable<ApplicationBase> applications)
        {
            settingsWork = new WorkCounter(() => OnPropertyChanged("IsGuiBusy"));
            this.applications = applications.OrderBy(x => x.Sequence).ThenBy(x => x.Name, StringComparer.Ordinal).ToList();
            foreach (var application in this.applications)
            {
                application.Manager = this;
                application.PropertyChanged += OnApplicationPropertyChanged;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ordered by Sequence, then name.
        /// </summary>
        public IEnumerable<ApplicationBase> Applications => applications;

        public ApplicationBase SelectedApplication => applications.FirstOrDefault(x => x.Selected);

        /// <summary>
        /// True while an application is Running: one of its models has an edit open, as during a
        /// download. Changes raise "IsBusy".
        /// </summary>
        public bool IsBusy => applications.Any(x => x.ApplicationState != ApplicationState.Stopped);

        /// <summary>
        /// True while the settings are being reset, saved or recalled.
        /// </summary>
        public bool IsGuiBusy => settingsWork.Active;

        /// <summary>
        /// A service every application's models find through Get, unless they hold their own.
        /// </summary>
        public void AddService(Type type, object service)
        {
            lock (services)
            {
                services[type] = service;
            }
        }

        /// <summary>
        /// A service added here, else one the selected application (then any other) holds.
        /// </summary>
        public T Get<T>() where T : class
        {
            return (FindService(typeof(T)) ?? applications.OrderByDescending(x => x.Selected)
                .Select(x => x.GetService(typeof(T))).FirstOrDefault(x => x != null)) as T;
        }

        /// <summary>
        /// Every application back to its defaults; the first application is selected.
        /// </summary>
        public void Reset()
        {
            using (settingsWork.Begin())
            {
                foreach (var application in applications)
                {
                    application.Reset();
                }

                Select(applications.FirstOrDefault());
            }
        }

        public void Save(string fileName)
        {
            using (settingsWork.Begin())
            {
                var root = new XElement(RootName, applications.Select(application => new XElement("Application",
                    new XAttribute("Name", application.Name),
                    new XAttribute("Selected", application.Selected),
                    application.HardwareManagers.Select(manager => new XElement("HardwareManager",
                        new XAttribute("Name", manager.Name),
                        new XAttribute("Selected", manager.SelectedItem?.Name ?? string.Empty),
                        manager.GetItems().Select(model => new XElement("Model", new XAttribute("Name", model.Name), SettingElements(model))))))));
                new XDocument(root).Save(fileName);
            }
        }

        /// <summary>
        /// Puts back the settings and selections a settings file holds; what it does not name is
        /// left as it is. A file that is not a settings file, or a value that does not read,
        /// throws InvalidFileException before anything changes.
        /// </summary>
        public void Recall(string fileName)
        {
            XElement root;
            try
            {
                root = XDocument.Load(fileName).Root;
            }
            catch (XmlException ex)
            {
                throw new InvalidFileException(fileName + " is not a settings file: " + ex.Message);
            }

            if (root.Name != RootName)
            {
                throw new InvalidFileException(fileName + " is not a settings file.");
            }

            var changes = new List<Action>();
            foreach (var applicationElement in root.Elements("Application"))
            {
                var application = Named(applications, applicationElement);
                if (application == null)
                {
                    continue;
                }

                foreach (var managerElement in applicationElement.Elements("HardwareManager"))
                {
                    var manager = Named(application.HardwareManagers, managerElement);
                    if (manager == null)
                    {
                        continue;
                    }

                    foreach (var modelElement in managerElement.Elements("Model"))
                    {
                        var model = Named(manager.GetItems(), modelElement);
                        if (model != null)
                        {
                            var assignments = new List<Action>();
                            ReadSettings(model, modelElement, assignments);
                            changes.Add(() => Assign(model, assignments));
                        }
                    }

                    var selected = manager.GetItems().FirstOrDefault(x => x.Name == (string)managerElement.Attribute("Selected"));
                    if (selected != null)
                    {
                        changes.Add(() => manager.Select(selected.DisplayName));
                    }
                }

                if ((bool?)applicationElement.Attribute("Selected") == true)
                {
                    changes.Add(() => Select(application));
                }
            }

            using (settingsWork.Begin())
            {
                changes.ForEach(x => x());
            }
        }

        /// <summary>
        /// Closes the applications' instrument sessions.
        /// </summary>
        public void Close()
        {
            foreach (var application in applications)
            {
                application.Close();
            }
        }

        internal object FindService(Type type)
        {
            lock (services)
            {
                object service;
                return services.TryGetValue(type, out service) ? service : null;
            }
        }

        private static T Named<T>(IEnumerable<T> models, XElement element) where T : ModelBase
        {
            return models.FirstOrDefault(x => x.Name == (string)element.Attribute("Name"));
        }

        private static IEnumerable<Setting> SavedSettings(ModelBase model)
        {
            return model.SettingList.Where(x => !RuntimeSettings.Contains(x.Name));
        }

        private static IEnumerable<XElement> SettingElements(ModelBase model)
        {
            foreach (var setting in SavedSettings(model))
            {
                var value = setting.ObjectValue;
                var nested = value as ModelBase;
                if (nested != null)
                {
                    yield return new XElement("Setting", new XAttribute("Name", setting.Name), SettingElements(nested));
                }
                else if (IsText(setting.ValueType))
                {
                    var formattable = value as IFormattable;
                    var text = formattable != null
                        ? formattable.ToString(value is double || value is float ? "R" : null, CultureInfo.InvariantCulture)
                        : TypeDescriptor.GetConverter(setting.ValueType).ConvertToInvariantString(value);
                    yield return new XElement("Setting", new XAttribute("Name", setting.Name), text);
                }
            }
        }

        /// <summary>
        /// Adds to assignments the values the element gives the model's settings, read now.
        /// </summary>
        private static void ReadSettings(ModelBase model, XElement element, List<Action> assignments)
        {
            foreach (var settingElement in element.Elements("Setting"))
            {
                var setting = SavedSettings(model).FirstOrDefault(x => x.Name == (string)settingElement.Attribute("Name"));
                var nested = setting?.ObjectValue as ModelBase;
                if (nested != null)
                {
                    ReadSettings(nested, settingElement, assignments);
                }
                else if (setting != null && IsText(setting.ValueType))
                {
                    object value;
                    try
                    {
                        value = TypeDescriptor.GetConverter(setting.ValueType).ConvertFromInvariantString(settingElement.Value);
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidFileException(string.Format("{0} is not a value of {1}: {2}", settingElement.Value, setting.Name, ex.Message));
                    }

                    assignments.Add(() => setting.ObjectValue = value);
                }
            }
        }

        private static bool IsText(Type type)
        {
            var converter = TypeDescriptor.GetConverter(type);
            return converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string));
        }

        /// <summary>
        /// The assignments in one edit of the model, so that it couples once they are all made.
        /// </summary>
        private static void Assign(HardwareModel model, List<Action> assignments)
        {
            using (model.BeginEdit())
            {
                assignments.ForEach(x => x());
            }
        }

        private void Select(ApplicationBase application)
        {
            if (application == null)
            {
                return;
            }

            foreach (var other in applications.Where(x => x != application))
            {
                other.Selected = false;
            }

            application.Selected = true;
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ApplicationState")
            {
                OnPropertyChanged("IsBusy");
            }
            else if (e.PropertyName == "Selected" && ((ApplicationBase)sender).Selected)
            {
                Select((ApplicationBase)sender);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Settings of this user on this machine, kept in a per-user file: folders, and the
    /// addresses of the instruments last connected, which the hardware models start with.
    /// </summary>
    public class LocalSettings
    {
        private readonly Dictionary<string, string> addresses = new Dictionary<string, string>();

        public LocalSettings()
        {
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            SettingsFileDirectory = string.Empty;
            MatlabStartupDiretory = string.Empty;
        }

        /// <summary>
        /// The file in this user's local application data that the program loads at start.
        /// </summary>
        public static string UserFileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            typeof(LocalSettings).Assembly.GetName().Name, "LocalSettings.xml");

        /// <summary>
        /// Where Save writes.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Searched first for the program's help and tool files; the program's folder unless the
        /// file says otherwise.
        /// </summary>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// The folder of the settings file last opened or saved.
        /// </summary>
        public string SettingsFileDirectory { get; set; }

        /// <summary>
        /// The folder MATLAB goes to when the program starts it.
        /// </summary>
        public string MatlabStartupDiretory { get; set; }

        /// <summary>
        /// The settings the file holds; the defaults where it holds none or cannot be read.
        /// </summary>
        public static LocalSettings Load(string fileName)
        {
            var settings = new LocalSettings { FileName = fileName };
            XElement root;
            try
            {
                root = File.Exists(fileName) ? XDocument.Load(fileName).Root : null;
            }
            catch (XmlException)
            {
                root = null;
            }

            if (root != null)
            {
                settings.WorkingDirectory = (string)root.Element("WorkingDirectory") ?? settings.WorkingDirectory;
                settings.SettingsFileDirectory = (string)root.Element("SettingsFileDirectory") ?? settings.SettingsFileDirectory;
                settings.MatlabStartupDiretory = (string)root.Element("MatlabStartupDirectory") ?? settings.MatlabStartupDiretory;
                foreach (var element in root.Elements("Address"))
                {
                    settings.addresses[(string)element.Attribute("Instrument")] = element.Value;
                }
            }

            return settings;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            lock (addresses)
            {
                new XDocument(new XElement("LocalSettings",
                    new XElement("WorkingDirectory", WorkingDirectory),
                    new XElement("SettingsFileDirectory", SettingsFileDirectory),
                    new XElement("MatlabStartupDirectory", MatlabStartupDiretory),
                    addresses.Select(x => new XElement("Address", new XAttribute("Instrument", x.Key), x.Value)))).Save(FileName);
            }
        }

        /// <summary>
        /// Remembers the addresses of the model's instruments.
        /// </summary>
        internal void StoreAddresses(HardwareModel model)
        {
            lock (addresses)
            {
                foreach (var instrumentModel in model.SubModels())
                {
                    addresses[AddressKey(model, instrumentModel)] = instrumentModel.Address;
                }
            }
        }

        /// <summary>
        /// Makes the remembered addresses the defaults of the model's instruments.
        /// </summary>
        public void ApplyAddresses(HardwareModel model)
        {
            lock (addresses)
            {
                foreach (var instrumentModel in model.SubModels())
                {
                    string address;
                    if (addresses.TryGetValue(AddressKey(model, instrumentModel), out address))
                    {
                        instrumentModel.AddressSetting.Init(address);
                    }
                }
            }
        }

        private static string AddressKey(HardwareModel model, InstrumentModel instrumentModel) => model.Name + "." + instrumentModel.GetType().Name;
    }

    /// <summary>
    /// MATLAB as the application's models see it: the application's MATLAB session.
    /// </summary>
    public class MatlabModel : ModelBase
    {
        /// <summary>
        /// Set to cancel a Start in progress.
        /// </summary>
        public bool CancellationPending { get; set; }

        public MatlabServiceBase Service() => Get<MatlabServiceBase>();

        public IEnumerable<string> GetVariableNames() => Service().GetVariableNames();

        /// <summary>
        /// Starts MATLAB (a warning in the log when it cannot) and changes to the startup folder
        /// of the local settings. Cancelled while it started, MATLAB is quit again.
        /// </summary>
        public void Start()
        {
            try
            {
                var service = Service().Start();
                if (!service.Started)
                {
                    return;
                }

                if (CancellationPending)
                {
                    service.Quit();
                    return;
                }

                var folder = Get<LocalSettings>()?.MatlabStartupDiretory;
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    service.Execute("cd('" + folder.Replace("'", "''") + "')");
                }
            }
            finally
            {
                CancellationPending = false;
            }
        }

        public void PutComplexArray(string name, Complex[] data) => Service().PutComplexArray(name, data);

        public Complex[] GetComplexArray(string name) => Service().GetComplexArray(name);
    }
}
