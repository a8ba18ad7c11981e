/*
 * Deletes Path on a worker task. It first tries Path as a file and, when the file removal returns
 * false, as a folder. Any exception reaches the caller through the returned task unchanged.
 */
using Talritra;

namespace Most.Engine.Model
{
    /// <summary>
    /// Удаление файлов или папок
    /// </summary>
    public class Remove : Transaction
    {
        /// <summary>
        /// Выполняет транзакцию
        /// </summary>
        public override System.Threading.Tasks.Task Execute()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                Logger.Log($"Remove {IdMessage}'{Path}'");
                if(!Talritra.Storage.File.Remove(Path))
                    Talritra.Storage.Folder.Remove(Path);
            });
        }
    }
}
