/*
 * Stores mod presets as JSON files with the .mtpreset extension in a Presets\MT folder under the
 * settings directory. It loads them, saves them, deletes them, exports a copy through a save
 * dialog and imports files through an open dialog. Imports are capped at MaxPresetsCount and
 * renamed to avoid clashes. The last dialog folder is kept in one field shared by export and
 * import. Most failures are logged and swallowed, returning empty results instead of throwing.
 */
using Talritra;
using Talritra.Extensions;
using Most.Common.Interfaces;
using Most.Common.Services.Presets;
using Most.Engine.Services;
using Most.UI.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ookii.Dialogs.Wpf;

namespace Most.UI.Services.Presets
{
    public class LocalPresetsProvider : IPresetsProvider
    {
        private const string PresetsProviderLogFormat = "[PresetsProvider]:{0}";

        private readonly ISettingsService _settingsService;

        private const string _presetDirectory = @"Presets\MT";
        private const string _presetExtension = ".mtpreset";
        /// <summary>
        /// Starts at the user's Personal folder and is reassigned from the dialog's
        /// InitialDirectory after an export and after a cancelled import.
        /// </summary>
        private string _previousSharePath { get; set; } = 
            Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public int MaxPresetsCount => 12;
        /// <summary>
        /// Recomputed on each access from the settings service, so it follows any change to
        /// SettingsDirectory.
        /// </summary>
        private string _workDirectory => Path.Combine(_settingsService.SettingsDirectory, _presetDirectory);
        private string _dialogFilter => "Сборка модификаций MOST (.mtpreset)|*.mtpreset";

        public LocalPresetsProvider(ISettingsService settingsService)
        {
            _settingsService = settingsService;
            // The folder is created up front so that Directory.GetFiles below does not fail on a
            // missing directory at first use.
            EnsureworkDirectory();
        }

        private void EnsureworkDirectory()
        {
            if (string.IsNullOrEmpty(_workDirectory))
            {
                return;
            }

            if (!Directory.Exists(_workDirectory))
            {
                Directory.CreateDirectory(_workDirectory);
            }
        }

        public IReadOnlyList<string> GetLocalPresetFiles()
        {
            // Not wrapped in try: directory errors propagate to the caller, and LoadLocalPresets
            // catches them.
            var files = Directory.GetFiles(_workDirectory, $"*{_presetExtension}");

            if (files.Length == 0)
            {
                return Array.Empty<string>();
            }

            return files;
        }

        public IReadOnlyList<IModsPreset> LoadLocalPresets()
        {
            try
            {
                var files = GetLocalPresetFiles();

                if (files.Count == 0)
                {
                    return Array.Empty<IModsPreset>();
                }

                return LoadPresetsFromFiles(files);
            }
            catch (Exception e)
            {
                Logger.Log(string.Format(PresetsProviderLogFormat, $"Не удалось загрузить пресеты по пути {_workDirectory}"), e);
                return Array.Empty<IModsPreset>();
            }
        }

        private List<IModsPreset> LoadPresetsFromFiles(IEnumerable<string> files)
        {
            var presets = new List<IModsPreset>();
            foreach (var file in files)
            {
                // Each file has its own try, so a malformed file, or one whose JSON is null (which
                // makes the FilePath assignment fail), is logged and skipped while the rest still
                // load.
                try
                {
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    var data = File.ReadAllText(file);
                    var preset = Newtonsoft.Json.JsonConvert.DeserializeObject<ModsPreset>(data);
                    // FilePath is the file that was read, so later delete or import naming works
                    // from this path; RestoreModifications runs after deserialization.
                    preset.FilePath = file;
                    preset.RestoreModifications();
                    presets.Add(preset);
                }
                catch (Exception e)
                {
                    Logger.Log(string.Format(PresetsProviderLogFormat, $"Не удалось загрузить пресет по пути {file}"), e);
                }
            }
            Logger.Log(string.Format(PresetsProviderLogFormat, $"Загружено {presets.Count} сборок"));
            return presets;
        }

        public void SavePresets(IEnumerable<IModsPreset> presets)
        {
            presets.ForEach(preset => SavePreset(preset));
        }

        public void SavePreset(IModsPreset preset)
        {
            try
            {
                if (preset == null)
                {
                    return;
                }

                // The file name is the preset name plus the extension, so two presets with the
                // same name write to the same file, and the later one overwrites the earlier.
                var filePath = Path.Combine(_workDirectory, preset.Name) + _presetExtension;

                SavePresetToPath(preset, filePath);
                preset.FilePath = filePath;

                Logger.Log(string.Format(PresetsProviderLogFormat, $"Успешно сохранен пресет {preset.Name} по пути {filePath} (модификаций - {preset.ModsCount})"));
            }
            catch (Exception e)
            {
                Logger.Log(string.Format(PresetsProviderLogFormat, $"Не удалось сохранить пресет {preset.Name}"), e);
            }
        }

        /// <summary>
        /// Write errors are logged here and not rethrown, so callers such as SavePreset continue
        /// after a failed write.
        /// </summary>
        public void SavePresetToPath(IModsPreset preset, string path)
        {
            try
            {
                var data = Newtonsoft.Json.JsonConvert.SerializeObject(preset);
                File.WriteAllText(path, data);
            }
            catch (Exception e)
            {
                Logger.Log(string.Format(PresetsProviderLogFormat, $"Не удалось записать данные пресета {preset.Name} по пути {path}"), e);
            }
        }

        public void RemovePresetFile(IModsPreset preset)
        {
            try
            {
                if (preset == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(preset.FilePath))
                {
                    return;
                }

                if (!File.Exists(preset.FilePath))
                {
                    return;
                }

                File.Delete(preset.FilePath);

                Logger.Log(string.Format(PresetsProviderLogFormat, $"Успешно удален пресет {preset.Name} по пути {preset.FilePath}"));
            }
            catch (Exception e)
            {
                Logger.Log(string.Format(PresetsProviderLogFormat, $"Не удалось удалить пресет {preset.Name}"), e);
            }
        }

        public void SharePreset(IModsPreset preset)
        {
            try
            {
                var saveDialog = new VistaSaveFileDialog
                {
                    InitialDirectory = _previousSharePath,
                    Title = Resources.Message("Most.Presets.SavePresetFile.Dialog.Title"),
                    FileName = preset.Name,
                    DefaultExt = _presetExtension,
                    Filter = _dialogFilter
                };

                if (saveDialog.ShowDialog() == true)
                {
                    
                    // A copy is written with FilePath cleared, so the original preset keeps its
                    // local path untouched.
                    var shareCopy = preset.Copy();
                    shareCopy.FilePath = string.Empty;

                    SavePresetToPath(shareCopy, saveDialog.FileName);
                    Logger.Log(string.Format(PresetsProviderLogFormat, $"Успешно перенесен пресет {shareCopy.Name} по пути {saveDialog.FileName}"));

                }

                _previousSharePath = saveDialog.InitialDirectory;
            }
            catch (Exception e)
            {
                Logger.Log(string.Format(PresetsProviderLogFormat, $"Не удалось поделиться пресетом {preset.Name}"), e);
            }
        }

        public IEnumerable<IModsPreset> SelectPresetToLoad(int actualPresetsCount, out bool hasSkippedPresets)
        {
            hasSkippedPresets = false;

            try
            {
                var openDialog = new VistaOpenFileDialog
                {
                    Title = Resources.Message("Most.Presets.AddPresetFile.Dialog.Title"),
                    Filter = _dialogFilter,
                    InitialDirectory = _previousSharePath,
                    RestoreDirectory = true,
                    Multiselect = true
                };

                if (openDialog.ShowDialog() == true)
                {
                    var presets = LoadPresetsFromFiles(openDialog.FileNames);

                    // Trims the import to the free slots. Example: with 10 existing presets and 4
                    // selected files, 14 > 12, so only 2 are kept and hasSkippedPresets is set.
                    // With 12 or more existing, Take gets zero or a negative count and keeps none.
                    if (actualPresetsCount + presets.Count > MaxPresetsCount)
                    {
                        presets = presets.Take(MaxPresetsCount - actualPresetsCount).ToList();
                        hasSkippedPresets = true;
                    }

                    foreach (var preset in presets)
                    {
                        try
                        {
                            // The new name comes from the source file name, not from preset.Name.
                            // If "Foo.mtpreset" exists, the loop tries "Foo_1", then "Foo_2", and
                            // so on, until a name is free.
                            var fileName = Path.GetFileNameWithoutExtension(preset.FilePath);
                            var filePath = Path.Combine(_workDirectory, fileName) + _presetExtension;

                            if (File.Exists(filePath))
                            {
                                var index = 0;
                                while (File.Exists(filePath))
                                {
                                    index++;
                                    filePath = $"{Path.Combine(_workDirectory, fileName)}_{index}{_presetExtension}";
                                }
                            }

                            var date = DateTime.Now;
                            preset.CreatedAt = date;
                            preset.UpdatedAt = date;
                            // Every imported preset gets a new Id, fresh timestamps and the
                            // IsImported mark, so it does not share identity with the file it came
                            // from.
                            preset.Id = Guid.NewGuid();
                            preset.FilePath = filePath;
                            preset.IsImported = true;

                            SavePresetToPath(preset, filePath);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(string.Format(PresetsProviderLogFormat, $"Не удалось перенести пресет {preset.Name} из файла"), e);
                        }
                    }

                    Logger.Log(string.Format(PresetsProviderLogFormat, $"Успешно добавлено {presets.Count} сборок"));
                    // The returned list includes presets whose save failed inside the loop, since
                    // those errors are only logged.
                    return presets;
                }

                _previousSharePath = openDialog.InitialDirectory;

                return Array.Empty<ModsPreset>();
            }
            catch (Exception e)
            {
                Logger.Log(string.Format(PresetsProviderLogFormat, $"Не удалось загрузить пресет из файла"), e);
                return Array.Empty<ModsPreset>();
            }
        }
    }
}
