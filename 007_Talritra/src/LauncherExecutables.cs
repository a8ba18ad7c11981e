using System;

namespace Talritra
{
	/// <summary>
	/// The BASE game center's own executable. Nothing on the machine records where it lives, so
	/// its folder is a setting (empty by default, and then FullPath is null).
	/// </summary>
	public static class BASEGameCenter
	{
		public const String Name = "BASE";

		public static class Executable
		{
			public const String FileName = "GameCenter.exe";

			public static String Path { get; set; }

			public static String FullPath => String.IsNullOrEmpty(Path) ? null : Factory.Path.Combine(Path, FileName);
		}
	}

	/// <summary>
	/// The VK Play game center's own executable; its folder is a setting as for BASEGameCenter.
	/// </summary>
	public static class VkPlayGameCenter
	{
		public const String Name = "VKPlay";

		public static class Executable
		{
			public const String FileName = "GameCenter.exe";

			public static String Path { get; set; }

			public static String FullPath => String.IsNullOrEmpty(Path) ? null : Factory.Path.Combine(Path, FileName);
		}
	}
}
