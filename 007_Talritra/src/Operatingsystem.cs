/*
 * Turns the platform id and the reported OS version numbers into a readable Windows name, and a
 * title with the version appended. Name and Title are computed once, when the type is first used,
 * and keep that value for the rest of the run. Version is read again on each access.
 */
using Microsoft.Win32;
using System;

namespace Talritra
{
	public static class OperatingSystem
	{
		#region Version

		public static System.Version Version => Environment.OSVersion.Version;

		#endregion

		#region Name

		private static String GenerateName()
		{
			String name = "unknown";
			// Platforms outside the 9x and NT families keep the lowercase "unknown", while an
			// unmatched version inside a family gives "Unknown".
			switch (Talritra.Platform.Id)
			{
				case PlatformID.Win32Windows:
					name = Win32.GenerateName();
					break;
				case PlatformID.Win32NT:
					name = WinNT.GenerateName();
					break;
				default:
					break;
			}
			return name;
		}

		public static String Name { get; } = GenerateName();

		/// <summary>
		/// Example: version 6.1.7601 on NT gives "Windows 7 (6.1.7601)"; Revision is not shown.
		/// </summary>
		public static String Title { get; } = $"{Name} ({Version.Major}.{Version.Minor}.{Version.Build})";

		#endregion

		#region Win32

		private static class Win32
		{
			public static String GenerateName()
			{
				String operatingSystem = "Unknown";
				// Within the 9x family the name is chosen by the minor number alone: 0, 10 or 90.
				switch (OperatingSystem.Version.Minor)
				{
					case 0:
						operatingSystem = "Windows 95";
						break;
					case 10:
						if (OperatingSystem.Version.Revision.ToString() == "2222A")
							operatingSystem = "Windows 98 Second Edition";
						else
							operatingSystem = "Windows 98";
						break;
					case 90:
						operatingSystem = "Windows Me";
						break;
					default:
						break;
				}
				return operatingSystem;
			}
		}

		#endregion

		#region WinNT

		private static class WinNT
		{
			public static String GenerateName()
			{
				String operatingSystem = "Unknown";
				// For major 5 and 6 the minor number is also needed: 5.1 gives Windows XP and 6.3
				// gives Windows 8.1, while a minor not listed, such as 6.4, stays "Unknown".
				switch (OperatingSystem.Version.Major)
				{
					case 3:
						operatingSystem = "Windows NT 3.51";
						break;
					case 4:
						operatingSystem = "Windows NT 4.0";
						break;
					case 5:
						switch (OperatingSystem.Version.Minor)
						{
							case 0:
								operatingSystem = "Windows 2000";
								break;
							case 1:
								operatingSystem = "Windows XP";
								break;
							case 2:
								operatingSystem = "Windows 2003";
								break;
							default:
								break;
						}
						break;
					case 6:
						switch (OperatingSystem.Version.Minor)
						{
							case 0:
								operatingSystem = "Windows Vista";
								break;
							case 1:
								operatingSystem = "Windows 7";
								break;
							case 2:
								operatingSystem = "Windows 8";
								break;
							case 3:
								operatingSystem = "Windows 8.1";
								break;
							default:
								break;
						}
						break;
					case 10:
						operatingSystem = "Windows 10";
						break;
					default:
						break;
				}
				return operatingSystem;
			}
		}

		#endregion
	}
}
