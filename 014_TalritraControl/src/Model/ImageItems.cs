/*
 * Observable collection that keeps its Active item in step with each item's IsActive flag. It
 * listens to every stored item, so an item switching itself on becomes Active and switching off
 * clears Active, while assigning Active flips the flags of the outgoing and incoming items. Adding
 * an already active item makes it Active.
 */
using System;
using System.Collections.ObjectModel;

namespace Talritra.Control.Model {
	public class ImageItems<T> : ObservableCollection<T>, IImageItems<T> where T : IImageItem {
		
		private T active;

		
		protected override void ClearItems() {
			// Clearing Active also marks the previously active item inactive. It runs before the
			// handlers are detached, because the setter re-attaches the item it changes.
			this.Active = default(T);
			foreach (T item in this) {
				item.IsActiveChanged -= OnIsActiveChanged;
			}
			base.ClearItems();
		}

		protected override void InsertItem(int index, T item) {
			// Null items are dropped silently and never enter the collection.
			if(item != null) {
				base.InsertItem(index, item);
				item.IsActiveChanged += OnIsActiveChanged;
				if(item.IsActive) {
					this.Active = item;
				}
			}
		}

		protected override void RemoveItem(int index) {
			T item = this[index];
			if(item.IsActive) {
				this.Active = default(T);
			}
			// Detached after clearing Active, because the setter re-attaches the item it
			// deactivates.
			item.IsActiveChanged -= OnIsActiveChanged;
			base.RemoveItem(index);
		}

		protected override void SetItem(int index, T item) {
			if(item != null) {
				T old = this[index];
				base.SetItem(index, item);
				item.IsActiveChanged += OnIsActiveChanged;
				// The replacement takes over the active state when either the old or the new item
				// was active.
				if(old.IsActive || item.IsActive) {
					this.Active = item;
				}
				// Detached last, because the Active setter re-attaches the old item after
				// deactivating it.
				old.IsActiveChanged -= OnIsActiveChanged;
			}
		}
		
		public bool IsEmpty {
			get { return this.Count == 0; }
		}
		
		public T Active {
			get { return active; }
			set {
				// Compared as references, since T has no equality operator.
				if ((object)this.active != (object)value) {
					T old = active;
					if (old != null && old.IsActive) {
						// The handler is removed while the flag is flipped so OnIsActiveChanged
						// does not re-enter this setter.
						old.IsActiveChanged -= OnIsActiveChanged;
						old.IsActive = false;
						old.IsActiveChanged += OnIsActiveChanged;
					}
					active = value;
					old = active;
					if (old != null && !old.IsActive) {
						old.IsActiveChanged -= OnIsActiveChanged;
						old.IsActive = true;
						old.IsActiveChanged += OnIsActiveChanged;
					}
					ActiveChanged?.Invoke(this, value);
				}
			}
		}
		
		public event EventHandler<T> ActiveChanged;
		
		private void OnIsActiveChanged(object sender, bool isActive) {
			this.Active = isActive ? (T)sender : default(T);
		}
	}
}
