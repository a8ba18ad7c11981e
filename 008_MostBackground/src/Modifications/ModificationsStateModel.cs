/*
 * Holds the modifications state, and the name or path blamed for a failure, each with its own
 * change event. State is stored in a ValueQueue whose Changed event is exposed directly as
 * StateChanged. CorruptedModification raises its event only when the value differs.
 */
using Talritra.Application.Model;
using System;

namespace Most.Background.Modifications
{
    public class ModificationsStateModel : IDisposable
    {
        private ValueQueue<States> state = new ValueQueue<States>("Modifications", States.Unknown);

        private string corruptedModification;

        public ModificationsStateModel() : base()
        {
        }

        public virtual void Dispose()
        {
            // Goes through the State setter and the queue, so subscribers may see the reset to
            // Unknown.
            State = States.Unknown;
        }

        public States State 
        { 
            get => state.Value; 
            set => state.Value = value; 
        }

        public event EventHandler<States> StateChanged 
        { 
            add => state.Changed += value; 
            remove => state.Changed -= value; 
        }

        public bool IsErrorState()
        {
            // CancelledByUser counts as an error, so Installer's recovery also runs after a user
            // cancel.
            return (State == States.InternetError ||
                    State == States.CancelledByUser ||
                    State == States.AccessDenied ||
                    State == States.Corrupted);
        }

        public string CorruptedModification
        {
            get => corruptedModification;
            set
            {
                if (corruptedModification != value)
                {
                    corruptedModification = value;
                    CorruptedModificationChanged?.Invoke(this, value);
                }
            }
        }

        public event EventHandler<string> CorruptedModificationChanged;
    }
}
