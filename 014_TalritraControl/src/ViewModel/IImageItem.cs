using System.ComponentModel;

namespace Talritra.Control.ViewModel {
	/// <summary>
	/// View-model side of a Model.IImageItem: the wrapped model, its key and active flag.
	/// </summary>
	public interface IImageItem<T> : INotifyPropertyChanged where T : Model.IImageItem {
		
		T Model { get; }

		string Key { get; }
		
		bool IsActive { get; set; }


		/// <summary>
		/// Raises PropertyChanged for the given name, for values computed outside the item.
		/// </summary>
		void OnPropertyChanged(string name);
	}
}
