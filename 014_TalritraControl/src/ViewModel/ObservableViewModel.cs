using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Talritra.Control.ViewModel {
	/// <summary>
	/// A collection of view models kept in step with a model collection: hand the model's
	/// CollectionChanged to OnModelChanged.
	/// </summary>
	public abstract class ObservableViewModel<TModel, TViewModel> : ObservableCollection<TViewModel> {
		
		protected abstract TViewModel CreateViewModel(TModel model);

		protected abstract TModel GetModel(TViewModel viewModel);


		/// <summary>
		/// View models are found by their model, so removed and replaced models drop their own view
		/// models wherever they stand. Reset rebuilds from the sender when it is the model list.
		/// </summary>
		protected virtual void OnModelChanged(object sender, NotifyCollectionChangedEventArgs e) {
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add:
					for (int i = 0; i < e.NewItems.Count; i++) {
						TViewModel viewModel = CreateViewModel((TModel)e.NewItems[i]);
						if (e.NewStartingIndex >= 0 && e.NewStartingIndex + i <= Count) {
							Insert(e.NewStartingIndex + i, viewModel);
						}
						else {
							Add(viewModel);
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (TModel model in e.OldItems) {
						int index = IndexOfModel(model);
						if (index >= 0) {
							RemoveAt(index);
						}
					}
					break;
				case NotifyCollectionChangedAction.Replace:
					for (int i = 0; i < e.OldItems.Count; i++) {
						int index = IndexOfModel((TModel)e.OldItems[i]);
						if (index >= 0) {
							this[index] = CreateViewModel((TModel)e.NewItems[i]);
						}
					}
					break;
				case NotifyCollectionChangedAction.Move:
					foreach (TModel model in e.OldItems) {
						int index = IndexOfModel(model);
						if (index >= 0 && index != e.NewStartingIndex) {
							Move(index, e.NewStartingIndex);
						}
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					Clear();
					if (sender is IEnumerable<TModel> models) {
						foreach (TModel model in models) {
							Add(CreateViewModel(model));
						}
					}
					break;
			}
		}

		private int IndexOfModel(TModel model) {
			for (int i = 0; i < Count; i++) {
				if (EqualityComparer<TModel>.Default.Equals(GetModel(this[i]), model)) {
					return i;
				}
			}
			return -1;
		}
	}
}
