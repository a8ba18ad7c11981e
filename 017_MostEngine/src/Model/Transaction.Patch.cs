using Talritra;
using Most.Patch.Storage;
using System;

namespace Most.Engine.Model
{
    /// <summary>
    /// Основная транзакция установки мода - модификация модов и клиента
    /// </summary>
    public class PatchUp : Transaction
    {

        /// <summary>
        /// Путь к временному кэшу
        /// </summary>
        public string CachePath { get; set; }

        /// <summary>
        /// Путь к клиенту игры, необходим в случае, если мод его модифицирует
        /// </summary>
        public string ClientPath { get; set; }

        /// <summary>
        /// Путь к клиенту модов (обычно res_mods или world_of_tanks2 или ...)
        /// </summary>
        public string ModsPath { get; set; }

        /// <summary>
        /// Выполняет транзакцию
        /// </summary>
        public override System.Threading.Tasks.Task Execute()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Загружаем файл патча
                    Logger.Log($"Patch '{Path}'");
                    var patches = Patches.Load(Path);
                    foreach (var patch in patches)
                    {
                        CancellationToken.ThrowIfCancellationRequested();
                        // Client-sourced patches read from the game client; all others read from
                        // the cache.
                        var sourcePath = (patch.Source == Patch.Model.Patch.SourceType.Client) ? ClientPath : CachePath;
                        var fromPath = Talritra.Factory.Path.Combine(sourcePath, patch.From);
                        var toPath = Talritra.Factory.Path.Combine(ModsPath, patch.To);
                        // The target is copied in only when it is missing. An existing target is
                        // patched in place, so running again applies the patch on top.
                        if (!Talritra.Storage.File.Exists(toPath))
                        {
                            Logger.Log($"Copy '{fromPath}' to '{toPath}'");
                            Talritra.Storage.File.Copy(fromPath, toPath);
                        }

                        CancellationToken.ThrowIfCancellationRequested();
                        // Выполняем патч
                        Logger.Log($"Patch '{Path}' ({patches.Encoding}) on '{toPath}' ({patch.Encoding})");
                        // Each target is loaded and saved in its own patch's encoding.
                        // patches.Encoding is only logged.
                        var target = Document.Load(toPath, patch.Encoding);
                        Most.Patch.Engine.Patch(target, patch);
                        Document.Save(target, patch.Encoding);
                    }
                }
                catch (Exception ex)
                {
                    // Failures and cancellation are wrapped in CannotPatchFile.
                    ex = new CannotPatchFile(Path, ex);
                    Logger.Log(ex);
                    throw ex;
                }
            });
        }
    }
}
