using System;

using MostRegistry = Talritra.Registry.LocalMachine.Software.Microsoft.Windows.CurrentVersion.Uninstall.Most;
using MostData = Talritra.Registry.LocalMachine.Software.Talritra.Most.Data;

namespace Talritra
{
	/// <summary>
	/// The installed program as the installer left it in the registry: its Uninstall entry (path,
	/// version) and its data key (id, data folder). Values can be set directly where there is no
	/// registry.
	/// </summary>
	public static class Most
	{
		#region Path

		private static String path;

		public static String Path
		{
			get => path ?? Factory.Path.Normalize(MostRegistry.InstallLocation.Value);
			set => path = value;
		}

		public static Boolean IsInstalled => !String.IsNullOrEmpty(Path);

		#endregion

		#region Version

		private static String version;

		public static String Version
		{
			get => version ?? MostRegistry.DisplayVersion.Value;
			set => version = value;
		}

		#endregion

		#region Data

		public static class Data
		{
			private static Guid? id;
			private static String path;

			/// <summary>
			/// Guid.Empty when the registry holds no valid id.
			/// </summary>
			public static Guid Id
			{
				get => id ?? (Guid.TryParse(MostData.Id.Value, out Guid value) ? value : Guid.Empty);
				set => id = value;
			}

			public static String Path
			{
				get => path ?? MostData.Path.Value;
				set => path = value;
			}
		}

		#endregion

		#region Diagnosis

		public static class Diagnosis
		{
			public const String FileName = "Most.Diagnosis.exe";

			public static String FullPath => Factory.Path.Combine(Most.Path, FileName);
		}

		#endregion
	}
}
