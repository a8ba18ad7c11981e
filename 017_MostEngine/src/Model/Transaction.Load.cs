using Talritra;
using static Most.Configuration.Storage.Raw.Storage.Cache;
using System;
using System.Threading.Tasks;

namespace Most.Engine.Model
{
    /// <summary>
    /// Транзакция загрузки файла
    /// </summary>
    public class Load : Transaction
    {
        private long _received;

        /// <summary>
        /// Ссылка для скачивания
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Выполняет транзакцию загрузки
        /// </summary>
        public override async Task Execute()
        {
            // Reset so a repeated run counts from zero.
            _received = 0;
            try
            {
                Logger.Log($"Load {IdMessage}'{Url}'");

                // Создаем папку, удаляем старый файл
                Talritra.Storage.File.CreateDirectory(Path);
                Talritra.Storage.File.Remove(Path);

                // Используем IProgress<int> для точного отслеживания прогресса
                var progress = new Progress<int>(OnDownloadProgressChanged);

                // Вызов обновленного метода фабрики загрузки. Передаем прогресс и токен отмены.
                await Talritra.Factory.Http.DownloadFileTransactionAsync(Url, Path, progress, CancellationToken);

                // Если мод из хранилища, то скрыт
                if (Most.Configuration.Storage.Raw.Storage.Cache.File.IsTechnical(Path))
                    Talritra.Storage.File.Hide(Path);
            }
            catch (Exception ex)
            {
                // Cancellation is wrapped in CannotLoadFile like any other failure.
                ex = new CannotLoadFile(Url, Path, ex);
                Logger.Log(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Caps what is reported so the total never passes Size. Example: Size 100, 90 received,
        /// chunk of 20: _received becomes 110, d is 10, and 10 is reported. A chunk lying wholly
        /// past Size reports nothing.
        /// </summary>
        private void OnDownloadProgressChanged(int bytesReceived)
        {
            _received += bytesReceived;
            if (_received > Size)
            {
                var d = (int)(_received - Size);
                if (d >= bytesReceived)
                    return;
                else
                    bytesReceived = bytesReceived - d;
            }
            OnProgressChanged(bytesReceived, bytesReceived, Size);
        }
    }
}
