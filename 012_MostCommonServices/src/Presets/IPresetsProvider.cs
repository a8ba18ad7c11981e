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
		Guid Id { get; set; }
		string Name { get; }
		string Description { get; }
		string FilePath { get; set; }
		DateTime CreatedAt { get; set; }
		DateTime? UpdatedAt { get; set; }
		bool IsImported { get; set; }
		long ModsCount { get; }
		IGroupsCollection GroupedMods { get; }
		bool HasNameError { get; }
		bool IsApplied { get; set; }

		IModsPreset Copy();
		void CheckNameErrors(Func<List<string>> getNames);
		bool IsModificationsEquals(List<Most.Game.Model.Raw.Modification> modifications);
	}

	/// <summary>
	/// Modifications grouped for display: Count groups holding TotalCount modifications.
	/// </summary>
	public interface IGroupsCollection
	{
		int Count { get; }
		long TotalCount { get; }
	}
}

namespace Most.Common.Services.Presets
{
	/// <summary>
	/// Reads, writes, shares and imports the presets saved on this computer.
	/// </summary>
	public interface IPresetsProvider
	{
		int MaxPresetsCount { get; }

		IReadOnlyList<IModsPreset> LoadLocalPresets();
		void SavePreset(IModsPreset preset);
		void SavePresetToPath(IModsPreset preset, string path);
		void RemovePresetFile(IModsPreset preset);
		void SharePreset(IModsPreset preset);
		IEnumerable<IModsPreset> SelectPresetToLoad(int actualPresetsCount, out bool hasSkippedPresets);
	}
}
