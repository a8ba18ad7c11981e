/*
 * Contract for a keyed item whose active flag raises an event carrying the new value.
 */
using System;

namespace Talritra.Control.Model {
	public interface IImageItem {
		
		string Key { get; }
		
		bool IsActive { get; set; }


		event EventHandler<bool> IsActiveChanged;
	}
}
