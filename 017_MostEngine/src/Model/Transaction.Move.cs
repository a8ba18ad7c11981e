/*
 * A transaction that moves the file From to Path on a worker task through the storage helper,
 * which also receives the log message. The move is logged only after the helper returns. Any
 * exception is logged and rethrown wrapped in CannotMoveFile.
 */
using Talritra;
using System;

namespace Most.Engine.Model
{
    /// <summary>
    /// Модель представляющая транзакцию по перемещению файла
    /// </summary>
    public class Move : Transaction
    {
        /// <summary>
        /// Путь к исходному файлу
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Выполняет транзакцию
        /// </summary>
        public override System.Threading.Tasks.Task Execute()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var message = $"Move {IdMessage}'{From}' to '{Path}'";
                    Talritra.Storage.File.Move(From, Path, message);
                    Logger.Log(message);
                }
                catch (Exception ex)
                {
                    ex = new CannotMoveFile(From, Path, ex);
                    Logger.Log(ex);
                    throw ex;
                }
            });
        }
    }
}
