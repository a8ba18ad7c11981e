using System;

namespace Most.Common.Services.SystemInfo
{
	/// <summary>
	/// Unsupported: a Windows NT older than 10.0. The embedded browser (WebView2) runs on Windows 10
	/// and later, the newest family Talritra.OperatingSystem names ("Windows 10" for every major 10
	/// release). Any other platform is not a Windows and so never marked.
	/// </summary>
	public class WindowsSystemInfoService : IWindowsSystemInfoService
	{
		public bool IsUnsupported { get; } =
			Talritra.Platform.Id == PlatformID.Win32NT && Talritra.OperatingSystem.Version.Major < 10;
	}
}
