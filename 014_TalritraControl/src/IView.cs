/*
 * Contract for a view that exposes a settable UIElement named Context.
 */
using System.Windows;

namespace Talritra.Control {
	public interface IView {
		UIElement Context { get; set; }
	}
}
