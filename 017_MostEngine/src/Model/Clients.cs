/*
 * Keeps an observable list of game clients and tracks one active client among them. Each inserted
 * or replacing item is subscribed to its IsActiveChanged event, so a client that reports itself
 * active becomes Active. The Active setter clears IsActive on the previous client and sets it on
 * the new one. Added and Removed fire alongside the collection changes, and removing the active
 * client hands activity to a neighbour.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Most.Engine.Model
{
    public class Clients : ObservableCollection<Client>
    {
        private Client active;

        #region Collection

        protected override void ClearItems()
        {
            // Items are copied before clearing so that each one can still be unsubscribed and
            // reported through Removed after the list is empty.
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
            {
                item.IsActiveChanged -= OnIsActiveChanged;
                Removed?.Invoke(this, item);
            }
            Active = null;
        }

        protected override void InsertItem(int index, Client item)
        {
            if (item != null)
            {
                base.InsertItem(index, item);
                Added?.Invoke(this, item);
                // The first non-null client added becomes active, as does any client that already
                // reports itself active. Null items are dropped silently.
                if (Active == null || item.IsActive)
                    Active = item;
                item.IsActiveChanged += OnIsActiveChanged;
            }
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            item.IsActiveChanged -= OnIsActiveChanged;
            if (Active == item)
            {
                // The neighbour becomes active before the item leaves the list. With [A, B, C] and
                // B active, removing index 1 makes A active. Removing index 0 picks index 1, and
                // removing the only item leaves no active client.
                int i = index > 0 ? index - 1 : this.Count > 1 ? 1 : -1;
                Active = i != -1 ? this[i] : null;
            }
            base.RemoveItem(index);
            Removed?.Invoke(this, item);
        }

        protected override void SetItem(int index, Client item)
        {
            if (item != null)
            {
                var old = this[index];
                old.IsActiveChanged -= OnIsActiveChanged;
                base.SetItem(index, item);
                Removed?.Invoke(this, old);
                Added?.Invoke(this, item);
                // A replacement takes over activity if either the old or the new client was
                // active.
                if (old.IsActive || item.IsActive)
                    Active = item;
                item.IsActiveChanged += OnIsActiveChanged;
            }
        }

        public event EventHandler<Client> Added;
        public event EventHandler<Client> Removed;

        #endregion Collection

        #region Active

        public Client Active
        {
            get { return active; }
            protected set
            {
                if (active != value)
                {
                    if (active != null)
                        active.IsActive = false;
                    active = value;
                    if (active != null)
                        active.IsActive = true;
                    ActiveChanged?.Invoke(this, value);
                }
            }
        }

        public event EventHandler<Client> ActiveChanged;

        #endregion Active

        #region Event handlers

        /// <summary>
        /// Only a switch to true is acted on. A client turning itself inactive leaves Active
        /// unchanged.
        /// </summary>
        private void OnIsActiveChanged(object sender, bool isActive)
        {
            var item = sender as Client;
            if (item != null && isActive)
                Active = item;
        }

        #endregion Event handlers

        public Client Find(string path)
        {
            // Paths are compared ignoring case. Returns null when no client matches.
            return (from item in this
                    where string.Equals(item.Path, path, System.StringComparison.InvariantCultureIgnoreCase)
                    select item).FirstOrDefault();
        }
    }
}
