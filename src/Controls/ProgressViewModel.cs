/*
 * Runs a caller-supplied Action on a background task when the screen is activated, then asks the
 * screen to close once that action ends. The action receives this view model, so it can update
 * Message and check CancelPending. Cancel sets CancelPending, which notifies the view and invokes
 * CancelAction. Exceptions from the action go to ExceptionAction. Completed is set in a finally
 * block and is what CanCloseAsync reports, so closing is refused while the work is still running.
 */
using System;
using Caliburn.Micro;
using System.Threading.Tasks;

namespace SignalStudio.Controls
{
    public class ProgressViewModel : Screen
    {
        private bool cancelPending = false;

        public string Message { get; set; }

        public bool Completed { get; private set; }
        public bool CancelPending
        {
            get
            {
                return cancelPending;

            }
            set
            {
                cancelPending = value;
                NotifyOfPropertyChange(() => CancelPending);

                // Only a true value invokes CancelAction, and it runs synchronously on the
                // setter's thread; the reset at activation only raises the change notification.
                if (cancelPending && this.CancelAction != null)
                {
                    this.CancelAction(this);
                }
            }
        }

        public Action<ProgressViewModel> Action { get; set; }
        public Action<ProgressViewModel> CancelAction { get; set; }
        public Action<ProgressViewModel, Exception> ExceptionAction { get; set; }




        private bool cancelVisible = true;
        public bool CancelVisible
        {
            get { return cancelVisible; }
            set
            {
                cancelVisible = value;
                NotifyOfPropertyChange(() => CancelVisible);
            }
        }


        public ProgressViewModel()
        {
            this.DisplayName = string.Empty;
        }

        protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);

            // The task is not awaited, so activation finishes at once while the action runs
            // separately.
            Task.Factory.StartNew(() =>
                {
                    Completed = false;
                    CancelPending = false;

                    try
                    {
                        if (this.Action != null)
                        {
                            this.Action(this);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionAction != null)
                        {
                            ExceptionAction(this, ex);
                        }
                    }
                    finally
                    {
                        // This runs before the continuation below, so the close request it makes
                        // passes CanCloseAsync.
                        Completed = true;
                    }

                })
               .ContinueWith(t =>
               {
                   this.TryCloseAsync();
               });
        }

        public void Cancel()
        {
            CancelPending = true;
        }

        public override Task<bool> CanCloseAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Completed);
        }

    }
}
