using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.Scripts
{
    /// <summary>
    /// Сервис загрузки JavaScript скриптов
    /// </summary>
    public interface IScriptLoader
    {
        /// <summary>
        /// Загрузка скрипта по имени
        /// </summary>
        /// <param name="scriptName">Имя скрипта</param>
        Task<string> LoadScriptAsync(string scriptName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Загрузка скрипта из байтов
        /// </summary>
        Task<string> LoadScriptAsync(byte[] scriptData, string scriptName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Загрузка скрипта с параметрами подстановки
        /// </summary>
        /// <param name="scriptName">Имя скрипта</param>
        /// <param name="parameters">Параметры для подстановки</param>
        Task<string> LoadScriptWithParamsAsync(string scriptName, Dictionary<string, object> parameters, CancellationToken cancellationToken = default);

        /// <summary>
        /// Загрузка скрипта из байтов с параметрами
        /// </summary>
        Task<string> LoadScriptWithParamsAsync(byte[] scriptData, string scriptName, Dictionary<string, object> parameters, CancellationToken cancellationToken = default);
    }
}
