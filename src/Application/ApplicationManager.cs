using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace SignalStudio
{
    /// <summary>
    /// The applications of the program, the services they share, and the settings files.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ApplicationManager : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<ApplicationBase> Applications => throw new NotImplementedException();

        public ApplicationBase SelectedApplication => throw new NotImplementedException();

        public bool IsBusy => throw new NotImplementedException();

        public bool IsGuiBusy => throw new NotImplementedException();

        public void AddService(Type type, object service) => throw new NotImplementedException();

        public T Get<T>() where T : class => throw new NotImplementedException();

        public void Reset() => throw new NotImplementedException();

        public void Save(string fileName) => throw new NotImplementedException();

        public void Recall(string fileName) => throw new NotImplementedException();

        public void Close() => throw new NotImplementedException();
    }

    /// <summary>
    /// Settings of this user on this machine, kept in a per-user file.
    /// </summary>
    public class LocalSettings
    {
        public string WorkingDirectory { get; set; }

        public string SettingsFileDirectory { get; set; }

        public string MatlabStartupDiretory { get; set; }

        public void Save() => throw new NotImplementedException();
    }

    /// <summary>
    /// MATLAB as the application's models see it.
    /// </summary>
    public class MatlabModel : ModelBase
    {
        public bool CancellationPending { get; set; }

        public MatlabServiceBase Service() => throw new NotImplementedException();

        public IEnumerable<string> GetVariableNames() => throw new NotImplementedException();

        public void Start() => throw new NotImplementedException();

        public void PutComplexArray(string name, Complex[] data) => throw new NotImplementedException();

        public Complex[] GetComplexArray(string name) => throw new NotImplementedException();
    }
}
