using System;
using System.Runtime.InteropServices;

namespace Talritra
{
	/// <summary>
	/// A native library loaded from a file; Close (or Dispose) frees it. Failures are kept in
	/// ErrorsOccurred rather than thrown.
	/// </summary>
	public class Library : IDisposable
	{
		#region Properties

		protected IntPtr Handle { get; private set; } = IntPtr.Zero;

		public Boolean IsLoaded => Handle != IntPtr.Zero;

		public Boolean ErrorsOccurred { get; protected set; } = false;

		#endregion

		#region Load

		public virtual Boolean Load(String path)
		{
			if (!IsLoaded)
			{
				try
				{
					if (NativeLibrary.TryLoad(path, out IntPtr handle))
					{
						Handle = handle;
					}
					Logger.Log($"[Library] Load '{path}' ({IsLoaded})");
				}
				catch (System.Exception exception)
				{
					ErrorsOccurred = true;
					Logger.Log(exception);
				}
			}
			return IsLoaded;
		}

		#endregion

		#region Close

		public virtual void Close()
		{
			if (IsLoaded)
			{
				NativeLibrary.Free(Handle);
				Handle = IntPtr.Zero;
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			Close();
		}

		#endregion
	}
}
