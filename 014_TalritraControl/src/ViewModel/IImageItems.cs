/*
 * View-model contract exposing emptiness and the active item as an IImageItem<T> wrapper, with
 * change notification.
 */
using System;
using System.ComponentModel;

namespace Talritra.Control.ViewModel {
	public interface IImageItems<T> : INotifyPropertyChanged where T : Model.IImageItem {
		
		bool IsEmpty { get; }
		
		IImageItem<T> Active { get; }

		
		event EventHandler<IImageItem<T>> ActiveChanged;
	}
}
