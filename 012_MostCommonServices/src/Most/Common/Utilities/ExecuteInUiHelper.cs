using System;
using System.Threading.Tasks;
using System.Windows;

namespace Most.Common.Utilities
{
	/// <summary>
	/// Runs asynchronous work on the WPF UI thread and hands its result back to the caller.
	/// </summary>
	public static class ExecuteInUiHelper
	{
		/// <summary>
		/// Runs at once when already on the UI thread or when there is no application dispatcher.
		/// </summary>
		public static Task ExecuteInUiThreadAsync(Func<Task> action)
		{
			var dispatcher = Application.Current?.Dispatcher;
			if (dispatcher == null || dispatcher.CheckAccess())
			{
				return action();
			}
			return dispatcher.InvokeAsync(action).Task.Unwrap();
		}

		public static Task<T> ExecuteInUiThreadAsync<T>(Func<Task<T>> action)
		{
			var dispatcher = Application.Current?.Dispatcher;
			if (dispatcher == null || dispatcher.CheckAccess())
			{
				return action();
			}
			return dispatcher.InvokeAsync(action).Task.Unwrap();
		}
	}
}
