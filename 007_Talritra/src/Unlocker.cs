/*
 * CloseLockingWindows gets the locking processes from LockingProcesses, asks each one's main
 * window to close and waits up to five seconds for it to exit, logging and skipping any failure.
 * LockingProcesses opens a Restart Manager session, registers the one file, reads the process list
 * in two calls (size, then entries) and ends the session in finally. Any failed native call gives
 * an empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Talritra
{
	/// <summary>
	/// Asks the processes that hold a file open (found through the Windows Restart Manager) to close
	/// their main windows, so the file can be removed. Elsewhere there is nothing to ask.
	/// </summary>
	public static class Unlocker
	{
		public static void CloseLockingWindows(string path)
		{
			// The P/Invoke calls below are never reached off Windows.
			if (string.IsNullOrEmpty(path) || !System.OperatingSystem.IsWindows())
			{
				return;
			}

			foreach (var process in LockingProcesses(path))
			{
				try
				{
					Logger.Log($"Close '{process.ProcessName}' locking '{path}'");
					process.CloseMainWindow();
					// A process without a main window, or one that ignores the request, is left
					// running once the wait times out.
					process.WaitForExit(5000);
				}
				catch (System.Exception exception)
				{
					Logger.Log(exception);
				}
			}
		}

		private static List<System.Diagnostics.Process> LockingProcesses(string path)
		{
			var processes = new List<System.Diagnostics.Process>();
			// A nonzero return is an error code; no session exists then, so there is nothing to
			// end.
			if (RmStartSession(out uint session, 0, Guid.NewGuid().ToString()) != 0)
			{
				return processes;
			}

			try
			{
				uint needed = 0, count = 0, reasons = 0;
				// Only the absolute file path is registered, with no applications or services.
				if (RmRegisterResources(session, 1, new[] { System.IO.Path.GetFullPath(path) }, 0, null, 0, null) != 0)
				{
					return processes;
				}

				// The first call only tells how many entries there are.
				int result = RmGetList(session, out needed, ref count, null, ref reasons);
				// A result of 0 here means no process holds the file, so the list stays empty.
				if (result == ErrorMoreData && needed > 0)
				{
					var infos = new RM_PROCESS_INFO[needed];
					// count tells the second call the array's size and comes back as the number of
					// entries filled; if the list grew meanwhile, that call fails and nothing is
					// added.
					count = needed;
					result = RmGetList(session, out needed, ref count, infos, ref reasons);
					for (int i = 0; result == 0 && i < count; i++)
					{
						try
						{
							processes.Add(System.Diagnostics.Process.GetProcessById(infos[i].Process.dwProcessId));
						}
						catch (ArgumentException)
						{
							// The process has exited meanwhile.
						}
					}
				}
			}
			finally
			{
				RmEndSession(session);
			}

			return processes;
		}

		private const int ErrorMoreData = 234;

		[StructLayout(LayoutKind.Sequential)]
		private struct RM_UNIQUE_PROCESS
		{
			public int dwProcessId;
			public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct RM_PROCESS_INFO
		{
			public RM_UNIQUE_PROCESS Process;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string strAppName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string strServiceShortName;
			public int ApplicationType;
			public uint AppStatus;
			public uint TSSessionId;
			[MarshalAs(UnmanagedType.Bool)]
			public bool bRestartable;
		}

		[DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
		private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

		[DllImport("rstrtmgr.dll")]
		private static extern int RmEndSession(uint pSessionHandle);

		[DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
		private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

		[DllImport("rstrtmgr.dll")]
		private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);
	}
}
