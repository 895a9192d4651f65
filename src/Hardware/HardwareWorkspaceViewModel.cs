using System.Linq;
using Caliburn.Micro;

namespace SignalStudio.Hardware
{
    /// <summary>
    /// The content of the application's workspace: one HardwareManagerViewModel a hardware manager
    /// that holds any hardware (capture, playback, envelope playback), all active while it is.
    /// </summary>
    public class HardwareWorkspaceViewModel : Conductor<HardwareManagerViewModel>.Collection.AllActive
    {
        private readonly ApplicationBase application;

        public HardwareWorkspaceViewModel(ApplicationBase application)
        {
            this.application = application;
            DisplayName = application.DisplayName;
            Reset();
        }

        /// <summary>
        /// Closes the managers' view models and shows new ones, built from the application as it
        /// is now.
        /// </summary>
        public void Reset()
        {
            foreach (var item in Items.ToList())
            {
                DeactivateItemAsync(item, true);
            }

            foreach (var manager in application.HardwareManagers.Where(x => x.SelectedItem != null))
            {
                ActivateItemAsync(new HardwareManagerViewModel(manager) { DisplayName = manager.DisplayName });
            }
        }
    }
}
