using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using SignalStudio.Engine;

namespace SignalStudio
{
    public enum ApplicationState
    {
        /// <summary>
        /// No model of the application is in the middle of an edit.
        /// </summary>
        Stopped,

        /// <summary>
        /// A model of the application has an edit open (BeginEdit), e.g. while it downloads.
        /// </summary>
        Running
    }

    /// <summary>
    /// The application: its hardware managers, MATLAB, and the services its models look up.
    /// MEF creates one and hands it the hardware models exported in the catalog.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ApplicationBase : ModelBase
    {
        private readonly WorkCounter edits;

        /// <summary>
        /// An application without hardware models, to host models made elsewhere.
        /// </summary>
        public ApplicationBase()
            : this(new CaptureModel[0], new PlaybackModel[0], new EnvelopePlaybackModel[0])
        {
        }

        [ImportingConstructor]
        public ApplicationBase(
            [ImportMany] IEnumerable<CaptureModel> captureModels,
            [ImportMany] IEnumerable<PlaybackModel> playbackModels,
            [ImportMany] IEnumerable<EnvelopePlaybackModel> envelopePlaybackModels)
        {
            edits = new WorkCounter(() => NotifyPropertyChanged("ApplicationState"));
            Name = "Application";
            DisplayName = "Application";

            var log = new Log();
            var localSettings = LocalSettings.Load(LocalSettings.UserFileName);
            AddService(typeof(Log), log);
            AddService(typeof(LocalSettings), localSettings);
            AddService(typeof(ExportServiceBase), new ExportServiceBase());
            AddService(typeof(MatlabServiceBase), new MatlabService { Log = log });

            MatlabModel = new MatlabModel { Parent = this };
            CaptureManager = new HardwareManager("Capture", captureModels) { Parent = this };
            PlaybackManager = new HardwareManager("Playback", playbackModels) { Parent = this };
            EnvelopePlaybackManager = new HardwareManager("EnvelopePlayback", envelopePlaybackModels) { Parent = this };

            foreach (var model in HardwareManagers.SelectMany(x => x.GetItems()))
            {
                localSettings.ApplyAddresses(model);
            }
        }

        public ApplicationState ApplicationState => edits.Active ? ApplicationState.Running : ApplicationState.Stopped;

        public Log Log => Get<Log>();

        public MatlabModel MatlabModel { get; private set; }

        /// <summary>
        /// The signal analyzers that capture.
        /// </summary>
        public HardwareManager CaptureManager { get; private set; }

        /// <summary>
        /// The signal generators that play the IQ waveform.
        /// </summary>
        public HardwareManager PlaybackManager { get; private set; }

        /// <summary>
        /// The generators that play the envelope waveform.
        /// </summary>
        public HardwareManager EnvelopePlaybackManager { get; private set; }

        internal IEnumerable<HardwareManager> HardwareManagers => new[] { CaptureManager, PlaybackManager, EnvelopePlaybackManager };

        /// <summary>
        /// The manager whose services this application falls back on.
        /// </summary>
        internal ApplicationManager Manager { get; set; }

        /// <summary>
        /// A service of this application (or of an ancestor), else one the manager holds.
        /// </summary>
        public override object GetService(Type serviceType)
        {
            return base.GetService(serviceType) ?? Manager?.FindService(serviceType);
        }

        /// <summary>
        /// Every hardware model back to its defaults, the item of lowest Sequence selected.
        /// </summary>
        public void Reset()
        {
            foreach (var manager in HardwareManagers)
            {
                manager.Reset();
            }
        }

        /// <summary>
        /// Closes the instrument sessions the models' drivers hold.
        /// </summary>
        public void Close()
        {
            foreach (var instrumentModel in HardwareManagers.SelectMany(x => x.GetItems()).SelectMany(x => x.SubModels()))
            {
                instrumentModel.Driver?.Close();
            }
        }

        /// <summary>
        /// Counts an edit of one of the application's models as running until it is disposed.
        /// </summary>
        internal IDisposable BeginWork() => edits.Begin();
    }

    /// <summary>
    /// Counts pieces of work in progress, from any thread; reports when the first begins and
    /// when the last ends.
    /// </summary>
    internal sealed class WorkCounter
    {
        private readonly Action changed;
        private int count;

        public WorkCounter(Action changed)
        {
            this.changed = changed;
        }

        public bool Active => Volatile.Read(ref count) > 0;

        /// <summary>
        /// One piece of work, until the result is disposed.
        /// </summary>
        public IDisposable Begin()
        {
            if (Interlocked.Increment(ref count) == 1)
            {
                changed();
            }

            return new Work(this);
        }

        private sealed class Work : IDisposable
        {
            private WorkCounter counter;

            public Work(WorkCounter counter)
            {
                this.counter = counter;
            }

            public void Dispose()
            {
                var c = Interlocked.Exchange(ref counter, null);
                if (c != null && Interlocked.Decrement(ref c.count) == 0)
                {
                    c.changed();
                }
            }
        }
    }

    /// <summary>
    /// Holds the application's hardware of one kind, ordered by Sequence (then display name);
    /// one item is Selected.
    /// </summary>
    public class HardwareManager : ModelBase
    {
        private readonly List<HardwareModel> items;

        public HardwareManager(string name, IEnumerable<HardwareModel> items)
        {
            Name = name;
            DisplayName = name;
            this.items = items.OrderBy(x => x.Sequence).ThenBy(x => x.DisplayName, StringComparer.Ordinal).ToList();
            foreach (var item in this.items)
            {
                item.Parent = this;
            }

            SelectDefault();
        }

        /// <summary>
        /// The item whose Selected flag is set; null only when there are no items.
        /// </summary>
        public HardwareModel SelectedItem => items.FirstOrDefault(x => x.Selected);

        public IEnumerable<HardwareModel> GetItems() => items;

        /// <summary>
        /// Selects the item of that display name; the others are cleared first, so a listener to
        /// "Selected" never sees two items selected. An unknown name changes nothing.
        /// </summary>
        public void Select(string displayName)
        {
            var item = items.FirstOrDefault(x => x.DisplayName == displayName);
            if (item == null)
            {
                return;
            }

            foreach (var other in items.Where(x => x != item))
            {
                other.Selected = false;
            }

            item.Selected = true;
        }

        /// <summary>
        /// Every item's settings back to their defaults, the first item selected.
        /// </summary>
        public void Reset()
        {
            foreach (var item in items)
            {
                using (item.BeginEdit())
                {
                    item.ResetSettings();
                }
            }

            SelectDefault();
        }

        private void SelectDefault()
        {
            if (items.Count > 0)
            {
                Select(items[0].DisplayName);
            }
        }
    }

    /// <summary>
    /// The instruments the composition found.
    /// </summary>
    public abstract class InstrumentService
    {
        public abstract IEnumerable<Instrument> Instruments { get; }
    }
}
