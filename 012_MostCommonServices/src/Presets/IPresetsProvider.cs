using Most.Common.Interfaces;
using System;
using System.Collections.Generic;

namespace Most.Common.Interfaces
{
	/// <summary>
	/// A saved set of modifications; FilePath is the file it was loaded from.
	/// </summary>
	public interface IModsPreset
	{
		Guid Id { get; }
		string Name { get; }
		string FilePath { get; }
	}
}

namespace Most.Common.Services.Presets
{
	/// <summary>
	/// Reads the presets saved on this computer.
	/// </summary>
	public interface IPresetsProvider
	{
		IReadOnlyList<IModsPreset> LoadLocalPresets();
	}
}
