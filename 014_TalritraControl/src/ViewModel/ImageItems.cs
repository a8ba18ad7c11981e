/*
 * Keeps a view-model list aligned index for index with the model collection set through Model.
 * Setting Model unhooks the old model's events, rebuilds through Reset and hooks the new model.
 * Each CollectionChanged action is applied at the same indexes, and view models that implement
 * IDisposable are disposed when they leave. After every change the Active view model is found
 * again by reference to the model's Active. Derived classes supply CreateViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Talritra.Control.ViewModel {
	/// <summary>
	/// Mirrors a Model.IImageItems collection as IImageItem view models, index for index. Active
	/// follows the model's Active; activating an item goes through its model.
	/// </summary>
	public abstract class ImageItems<T> : ObservableCollection<IImageItem<T>>, IImageItems<T> where T : Model.IImageItem {
		
		private Model.IImageItems<T> model;
		private IImageItem<T> active;


		/// <summary>
		/// Called for each model item on rebuild, insert and replace.
		/// </summary>
		protected abstract IImageItem<T> CreateViewModel(T item);

		public Model.IImageItems<T> Model {
			get { return model; }
			set {
				// Setting the same instance rebuilds nothing and raises no PropertyChanged.
				if (!ReferenceEquals(model, value)) {
					if (model != null) {
						model.CollectionChanged -= OnModelCollectionChanged;
						model.ActiveChanged -= OnModelActiveChanged;
					}
					model = value;
					// The old handlers are already removed, so the old model's events no longer
					// reach this list.
					Reset();
					if (model != null) {
						model.CollectionChanged += OnModelCollectionChanged;
						model.ActiveChanged += OnModelActiveChanged;
					}
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(Model)));
				}
			}
		}
		
		public bool IsEmpty {
			get { return this.Count == 0; }
		}
		
		public IImageItem<T> Active {
			get { return active; }
			private set {
				// The same view model again raises nothing; null is announced when no match
				// exists.
				if (!ReferenceEquals(active, value)) {
					active = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(Active)));
					ActiveChanged?.Invoke(this, value);
				}
			}
		}
		
		public event EventHandler<IImageItem<T>> ActiveChanged;


		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			base.OnCollectionChanged(e);
			// IsEmpty depends on Count, so it is announced again on every change of the list.
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEmpty)));
		}

		/// <summary>
		/// Rebuilds every view model from the model; the old ones are detached from their models.
		/// </summary>
		private void Reset() {
			// Disposed before Clear, since they cannot be reached afterwards.
			foreach (IImageItem<T> item in this) {
				(item as IDisposable)?.Dispose();
			}
			Clear();
			if (model != null) {
				foreach (T item in model) {
					Add(CreateViewModel(item));
				}
			}
			UpdateActive();
		}

		private void OnModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add:
					// Example: two items added at model index 3 become view models at 3 and 4.
					for (int i = 0; i < e.NewItems.Count; i++) {
						Insert(e.NewStartingIndex + i, CreateViewModel((T)e.NewItems[i]));
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					// Each pass removes at the same index because later items shift down; removing
					// two at index 1 removes this[1] twice.
					for (int i = 0; i < e.OldItems.Count; i++) {
						(this[e.OldStartingIndex] as IDisposable)?.Dispose();
						RemoveAt(e.OldStartingIndex);
					}
					break;
				case NotifyCollectionChangedAction.Replace:
					for (int i = 0; i < e.NewItems.Count; i++) {
						(this[e.NewStartingIndex + i] as IDisposable)?.Dispose();
						this[e.NewStartingIndex + i] = CreateViewModel((T)e.NewItems[i]);
					}
					break;
				case NotifyCollectionChangedAction.Move:
					Move(e.OldStartingIndex, e.NewStartingIndex);
					break;
				default:
					// Reset also covers this case and already updates Active, so the return skips
					// a second UpdateActive.
					Reset();
					return;
			}
			UpdateActive();
		}

		private void OnModelActiveChanged(object sender, T e) {
			UpdateActive();
		}

		/// <summary>
		/// The view model whose model is the model's Active item, or null.
		/// </summary>
		private void UpdateActive() {
			IImageItem<T> result = null;
			if (model != null && model.Active != null) {
				foreach (IImageItem<T> item in this) {
					// Matched by reference, so an equal but distinct model does not match.
					if (ReferenceEquals(item.Model, model.Active)) {
						result = item;
						break;
					}
				}
			}
			Active = result;
		}
	}
}
