using System;

namespace Most.Common.Utilites
{
    /// <summary>
    /// Класс, содержащий вспомогательные статические методы
    /// </summary>
    public static class RetryHelper
    {
        /// <summary>
        /// Вычисляет задержку с экспоненциальным увеличением и джиттером.
        /// </summary>
        /// <param name="retryCount">Номер попытки (начиная с 1).</param>
        /// <param name="initialDelayMs">Начальная задержка в мс.</param>
        /// <param name="maxDelayMs">Максимальная задержка в мс.</param>
        /// <returns>Задержка в миллисекундах.</returns>
        public static int CalculateExponentialBackoff(int retryCount, int initialDelayMs, int maxDelayMs)
        {
            // Экспоненциальное увеличение: delay = initial * 2^(retryCount - 1)
            double delay = initialDelayMs * Math.Pow(2, retryCount - 1);

            // Добавляем джиттер (±20% от задержки) для предотвращения синхронизации
            double jitter = (new Random().NextDouble() * 0.4 - 0.2); // -0.2 до +0.2
            // Jitter is applied before the cap, so the result never exceeds maxDelayMs. Below the
            // cap it varies by up to 20% either way. With initial 500 and retry 3 the base is
            // 2000, so the result falls between 1600 and 2400.
            delay = delay * (1 + jitter);

            // Large retry counts make the double huge or infinite; Math.Min clamps it before the
            // int cast, so no overflow occurs as long as maxDelayMs fits in an int.
            return (int)Math.Min(delay, maxDelayMs);
        }

        /// <summary>
        /// Определяет, является ли исключение фатальным и требующим обработки
        /// </summary>
        /// <param name="ex">Исключение для проверки</param>
        /// <returns>True, если исключение фатальное</returns>
        public static bool IsFatalException(Exception ex)
        {
            // Проверяем различные типы фатальных исключений
            return ex is OutOfMemoryException ||
                   ex is StackOverflowException ||
                   ex is System.ComponentModel.InvalidAsynchronousStateException ||
                   ex is System.Windows.Markup.XamlParseException;
        }

        /// <summary>
        /// Преобразует время из миллисекунд в строку формата чч:мм:сс
        /// </summary>
        /// <param name="milliseconds">Время в миллисекундах</param>
        /// <returns>Строка с отформатированным временем</returns>
        public static string GetTimeString(double milliseconds)
        {
            // Negative or NaN input yields zeros instead of a negative or garbage string.
            if (milliseconds < 0 || double.IsNaN(milliseconds))
            {
                return "00:00:00";
            }

            // The cast truncates fractional milliseconds before dividing. Hours are not wrapped at
            // 24, so 90000000 ms gives "25:00:00".
            long totalSeconds = (long)milliseconds / 1000;
            long hours = totalSeconds / 3600;
            long minutes = (totalSeconds % 3600) / 60;
            long seconds = totalSeconds % 60;

            return $"{hours:00}:{minutes:00}:{seconds:00}";
        }
    }
}
