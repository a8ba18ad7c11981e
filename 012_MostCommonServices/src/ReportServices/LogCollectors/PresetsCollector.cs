/*
 * Collects the locally stored presets for a report: each preset file's full path and size go to
 * FromFiles, and when the current settings name an applied preset that is among them, a line with
 * its name and file name is added as content. A missing provider or an empty preset list returns a
 * fallback result with the reason instead.
 */
using Talritra;
using Most.Common.Interfaces;
using Most.Common.Services.Presets;
using Most.Engine.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices.LogCollectors
{
    public class PresetsCollector : BaseLogCollector
    {
        private readonly IPresetsProvider _presetsProvider;
        private readonly ISettingsService _settingsService;
        public override string FileName => "presets.log";
        public override string Description => "Сборки модификаций";
        public override string SubDirectory => "Presets";

        public PresetsCollector(IPresetsProvider presetsProvider, ISettingsService settingsService)
        {
            _presetsProvider = presetsProvider;
            _settingsService = settingsService;
        }

        protected override async Task<LogCollectionResult> OnCollectAsync(CancellationToken cancellationToken)
        {
            if (_presetsProvider == null)
            {
                return CreateFallback("Провайдер данных PresetsProvider не доступен");
            }

            // Cancellation is checked only here, before loading; the file loop below does not
            // observe the token.
            cancellationToken.ThrowIfCancellationRequested();

            var localPresets = _presetsProvider.LoadLocalPresets();

            if (localPresets.Count == 0)
            {
                return CreateFallback("Отсутствуют сборки для добавления в отчет");
            }

            // Each entry pairs a full path with its length in bytes, then is split into two
            // parallel arrays for FromFiles, so index i in both refers to the same file.
            var files = new System.Collections.Generic.List<Tuple<string, long>>();
            foreach (var preset in localPresets)
            {
                // A preset whose file cannot be read (for example, FileInfo.Length throws
                // FileNotFoundException for a missing file) is logged and skipped, so files.Count
                // can be smaller than localPresets.Count.
                try
                {
                    var fileInfo = new FileInfo(preset.FilePath);
                    files.Add(new Tuple<string, long>(fileInfo.FullName, fileInfo.Length));
                }
                catch (Exception ex)
                {
                    Logger.Log($"Ошибка при добавлении сборки {preset.Name} в список файлов отчета", ex);
                }
            }
            Logger.Log($"Собрано {files.Count} сборок");

            var result = FromFiles(files.Select(f => f.Item1).ToArray(), files.Select(f => f.Item2).ToArray());

            if (localPresets.Count > 0)
            {
                // A null service or settings, or an AppliedPreset of Guid.Empty, leaves the result
                // without extra content.
                if (_settingsService?.CurrentSettings != null && _settingsService.CurrentSettings.AppliedPreset != Guid.Empty)
                {
                    // If no local preset has the applied id, the result is returned unchanged.
                    var appliedPreset = localPresets.FirstOrDefault(preset => preset.Id == _settingsService.CurrentSettings.AppliedPreset);
                    if (appliedPreset != null)
                    {
                        var lastAppliedPresetContent = $"Последняя примененная пользователем сборка - {appliedPreset.Name} || Файл сборки - {Path.GetFileName(appliedPreset.FilePath)}";
                        result.UpdateContent(lastAppliedPresetContent);

                        Logger.Log($"Добавлен контент для '{FileName}': {lastAppliedPresetContent}");
                    }
                }
            }

            return result;
        }
    }
}
