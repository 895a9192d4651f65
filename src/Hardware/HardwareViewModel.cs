/*
 * A Screen over a HardwareModel that shows its detail settings in a property grid and tracks
 * whether all sub-models are connected. Setting Connected starts a background connect or
 * disconnects. Sub-model flag changes reach the view only while the screen is active.
 * CheckConnection blocks behind a progress dialog until the pending connect task ends.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SignalStudio.Controls;
using SignalStudio.Framework;
using SignalStudio.Framework.Results;

namespace SignalStudio.Hardware
{
	public class HardwareViewModel : Screen
	{
		bool isConnecting;
		bool connected;
		/// <summary>
		/// The task of the latest DoConnect. CheckConnection waits on it, so it must be set before
		/// that wait.
		/// </summary>
		Task connecting;

		public PropertyGridViewModel PropertyGridViewModel { get; protected set; }

		public HardwareModel Model { get; private set; }

		public HardwareViewModel(HardwareModel model)
		{
			Model = model;
			PropertyGridViewModel = new PropertyGridViewModel(model.DetailSettings());
			// Seeds the field directly, so construction neither notifies nor connects.
			connected = model.IsConnected;
		}

		protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
		{
			await base.OnActivateAsync(cancellationToken);

			// Handlers are attached only while active and removed again in OnDeactivateAsync.
			Model.SubModels().ForEach(x => x.IsConnectedSetting.PropertyChanged += IsConnectedSetting_PropertyChanged);
		}

		protected override async Task OnDeactivateAsync(bool close, System.Threading.CancellationToken cancellationToken)
		{
			await base.OnDeactivateAsync(close, cancellationToken);

			Model.SubModels().ForEach(x => x.IsConnectedSetting.PropertyChanged -= IsConnectedSetting_PropertyChanged);
		}

		void IsConnectedSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The result is true only if every sub-model is connected. Writing the field skips the
			// setter's connect and disconnect, and the notification is sent to the UI thread.
			connected = Model.SubModels().All(x => x.IsConnected);
			Execute.OnUIThreadAsync(() => { NotifyConnectedChanged(); return Task.CompletedTask; });
		}
		
		public bool IsConnecting
		{
			get { return isConnecting; }
			set 
			{ 
				if (isConnecting == value)
					return;
				
				isConnecting = value;
				NotifyOfPropertyChange(() => IsConnecting);
			}
		}

		public bool Connected
		{
			get { return connected; }
			set
			{
				if (value == connected)
					return;
				
				connected = value;
				NotifyOfPropertyChange(() => Connected);
				
				// While a connect runs, the setter only records and announces the value.
				if (IsConnecting)
					return;
				
				if (value == false)
				{
					Model.Disconnect(null);
				}
				else if(!Model.IsConnected)
				{
					// A connect starts only if the model is not already connected, so setting true
					// on a connected model does nothing more.
					DoConnect();
				}
			}
		}
		
		protected virtual void DoConnect()
		{
			IsConnecting = true;
			// The connect runs on a worker thread, kept in connecting; the continuation runs on the
			// context current when DoConnect was called.
			(connecting = Task.Factory.StartNew(new Action(
				() => {
					StaticMethods.UpdateCulture();
					var now = DateTime.Now;
					try
					{
						Model.Connect();
					}
					catch (Exception ex)
					{
						// Errors are logged and not rethrown, so the continuation still runs and
						// reads IsConnected.
						Model.Get<Log>().Error(ex);
					}

					if (Model.IsConnected)
						Model.UpdateLocalSettings();

					// A connect that took 50 ms is followed by a 200 ms sleep, for about 250 ms in
					// total.
					if ((DateTime.Now - now).TotalMilliseconds < 200)
						System.Threading.Thread.Sleep(200);
				})
				)).ContinueWith(task => {
					// IsConnecting is cleared first. When the user sets true and the connect
					// fails, Connected becomes false through the setter, which then calls
					// Model.Disconnect(null).
					IsConnecting = false;
					Connected = Model.IsConnected;
				}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		public virtual bool CheckConnection()
		{
			// Any sub-model with a blank address stops the check, shows a message and attempts no
			// connect.
			if (Model.SubModels().Any(x => string.IsNullOrWhiteSpace(x.Address)))
			{
				Loader.ShowMessageBox("The instrument address is emtpy.", string.Empty,  MessageBoxOptions.Ok);
				return false;
			}

            // A connect starts only when none is running; a progress dialog waits for it, so the
            // UI keeps drawing, and IsConnected is read once it has finished.
            if (!Model.IsConnected)
            {
                if (!IsConnecting)
                    DoConnect();
                Loader.ShowDialog(new ProgressViewModel { DisplayName = "Connect", Action = x => connecting.Wait(), CancelAction = x => { }, CancelVisible = false });
            }

            return Model.IsConnected;
		}

		public virtual void InteractiveIO()
		{
			// Only the first sub-model's address is used.
			var subModels = Model.SubModels();
			var first = subModels.FirstOrDefault();
			var connectionString = first.Address;
			SignalStudio.Instrument.StartInteractiveIO(connectionString);
		}

		public virtual void UpdateGui()
		{
		}
		
		/// <summary>
		/// Raises the change without passing through the Connected setter's connect logic.
		/// </summary>
		private void NotifyConnectedChanged()
		{
			NotifyOfPropertyChange(() => Connected);
		}
	}
}
