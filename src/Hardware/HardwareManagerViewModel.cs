/*
 * Shows the hardware item currently selected in the HardwareManager and keeps that selection in
 * step with a bindable list of display names. Picking a name selects the matching item in the
 * manager and navigates to that item's view model. A Selected change raised by any item flows back
 * the other way through the same property. Item handlers are attached on activation and detached
 * on deactivation, so that back-sync runs only while the screen is active.
 */
using Caliburn.Micro;
using System.Linq;
using System.ComponentModel.Composition;
using SignalStudio.Converters;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace SignalStudio.Hardware
{    
    public class HardwareManagerViewModel : Conductor<IScreen>
    {        
        public ApplicationBase Application { get; private set; }
        public HardwareManager HardwareManager { get; private set; }

        public BindableCollection<string> DisplayNames { get; private set; }
        
        public bool ConfiguationVisible
        {
            // The configuration chooser appears only when there is more than one item to pick
            // from, unless it is forced on.
            get { return DisplayNames.Count > 1 || AlwaysShowConfiguration; }
        }

        public bool AlwaysShowConfiguration { get; set; }

        private string selectedDisplayName;
        public string SelectedDisplayName
        {
            get
            {
                return selectedDisplayName;
            }
            set
            {
                // The equality guard means assigning the current name again neither reselects nor
                // navigates.
                if (selectedDisplayName != value)
                {
                    selectedDisplayName = value;
                    
                    HardwareManager.Select(selectedDisplayName);                    
                        
                    NotifyOfPropertyChange(() => SelectedDisplayName);
                    Navigate();

                }
            }
        }

        public HardwareManagerViewModel(HardwareManager manager)
        {           
            Application = manager.Ancestor<ApplicationBase>();
            HardwareManager = manager;

            DisplayNames = new BindableCollection<string>(HardwareManager.GetItems().Select(x => x.DisplayName));           
            // Requires at least one item to be selected. Otherwise FirstOrDefault returns null and
            // reading DisplayName throws.
            selectedDisplayName = HardwareManager.GetItems().FirstOrDefault(x => x.Selected).DisplayName;            
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Navigate runs first so that base.OnActivateAsync finds an active item already set.
            Navigate();
            await base.OnActivateAsync(cancellationToken);

            foreach (var item in HardwareManager.GetItems())
            {
                item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
            }
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);

            foreach (var item in HardwareManager.GetItems())
            {
                // A new delegate for the same instance method compares equal, so this removes the
                // handler added on activation.
                item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            }
        }

        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Selected")
            {                
                // Only the first selected item is used, and a change that leaves nothing selected
                // is ignored.
                var selectedItem = HardwareManager.GetItems().FirstOrDefault(x => x.Selected);
                if (selectedItem != null)
                {
                    if (selectedItem.DisplayName != selectedDisplayName)
                    {
                        SelectedDisplayName = selectedItem.DisplayName;
                    }
                }
            }
        }
                
        private void Navigate()
        {
            // Like the constructor, this assumes a selected item exists. A fresh view model is
            // created on every navigation.
            var hardwareModel = HardwareManager.GetItems().FirstOrDefault(x => x.Selected);

            var viewModel = hardwareModel.CreateViewModel();
            ActivateItemAsync(viewModel as IScreen);
        }
    }
}
