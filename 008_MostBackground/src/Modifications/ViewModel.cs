/*
 * Extends the progress view model with the modifications status, forwarding StateChanged and
 * CorruptedModificationChanged as PropertyChanged for State and CorruptedModification. Replacing
 * Status moves the subscriptions from the old status object to the new one and immediately raises
 * a State notification.
 */
using Talritra.Application;

namespace Most.Background.Modifications
{
    public class ViewModel : Background.ViewModel
    {
        private ModificationsStateModel status;

        public ViewModel(ModificationsStateModel status, Model downloadProgress)
        {
            Model = downloadProgress;
            Status = status;
        }

        protected ModificationsStateModel Status
        {
            get
            {
                return status;
            }
            set
            {
                if (status != value)
                {
                    Unsubscribe(status);
                    status = value;
                    Subscribe(status);
                    // Called directly so bindings refresh State on assignment; the handler ignores
                    // the state argument.
                    OnStateChanged(this, value?.State ?? States.Unknown);
                }
            }
        }
        protected virtual void Subscribe(ModificationsStateModel model)
        {
            if (model != null)
            {
                model.StateChanged += OnStateChanged;
                model.CorruptedModificationChanged += OnCorruptedModificationChanged;
            }
        }
        protected virtual void Unsubscribe(ModificationsStateModel model)
        {
            if (model != null)
            {
                model.StateChanged -= OnStateChanged;
                model.CorruptedModificationChanged -= OnCorruptedModificationChanged;
            }
        }

        public States State
        {
            get
            {
                // Unknown when no status is attached.
                return Status?.State ?? States.Unknown;
            }
        }
        public string CorruptedModification
        {
            get
            {
                // Null when no status is attached or no modification was blamed.
                return Status?.CorruptedModification;
            }
        }

        private void OnStateChanged(object sender, States e)
        {
            OnPropertyChanged(nameof(State));
        }
        private void OnCorruptedModificationChanged(object sender, string e)
        {
            OnPropertyChanged(nameof(CorruptedModification));
        }
    }
}
