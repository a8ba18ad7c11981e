/*
 * Reports the OS platform id and labels the operating system, not the process, as x64 or x32 from
 * Environment.Is64BitOperatingSystem.
 */
using System;

namespace Talritra
{
	public static class Platform
	{
		#region Constant

		public const String x32 = "x32";
		public const String x64 = "x64";

		#endregion

		#region Id

		public static PlatformID Id => Environment.OSVersion.Platform;

		#endregion

		#region Name

		public static String Name => IsX64 ? x64 : x32;

		#region IsX32

		public static Boolean IsX32 => !IsX64;

		#endregion

		#region IsX64

		public static Boolean IsX64 => Environment.Is64BitOperatingSystem;

		#endregion

		#endregion

	}
}
