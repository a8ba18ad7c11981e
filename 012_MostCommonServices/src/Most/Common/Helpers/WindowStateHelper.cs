/*
 * Switches the borderless main window between maximized, normal and minimized, setting style,
 * resize mode and border thickness with each change.
 */
using System.Windows;

namespace Most.Common.Helpers
{
	/// <summary>
	/// Maximize, restore and minimize for the borderless main window.
	/// </summary>
	public static class WindowStateHelper
	{
		public static void Maximize(Window window)
		{
			// The style is bordered only while the state changes to Maximized and goes back to
			// None right after, so the window ends borderless; keep this order.
			window.WindowStyle = WindowStyle.SingleBorderWindow;
			window.WindowState = WindowState.Maximized;
			window.WindowStyle = WindowStyle.None;
			// A maximized window can't be resized; Normalize gives back CanResize and a zero
			// border.
			window.ResizeMode = ResizeMode.NoResize;
			window.BorderThickness = new Thickness(7);
		}

		public static void Normalize(Window window)
		{
			window.WindowStyle = WindowStyle.None;
			window.WindowState = WindowState.Normal;
			window.ResizeMode = ResizeMode.CanResize;
			window.BorderThickness = new Thickness(0);
		}

		public static void Minimize(Window window)
		{
			window.WindowState = WindowState.Minimized;
		}
	}
}
