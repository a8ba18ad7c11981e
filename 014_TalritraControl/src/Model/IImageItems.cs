/*
 * Contract for an observable collection of such items that tracks one Active item and reports when
 * it changes.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Talritra.Control.Model {
	public interface IImageItems<T> : ICollection<T>, INotifyCollectionChanged where T : IImageItem {
		
		bool IsEmpty { get; }

		T Active { get; set; }


		event System.EventHandler<T> ActiveChanged;
	}
}
