using System;

namespace Most.UI.Handlers.Groups
{
    /// <summary>
    /// Обработчики событий и команд
    /// </summary>
    public class GroupsHandlers : IDisposable
    {
        #region Data

        public ReadOnlyMaker ReadOnlyMaker;

        /// <summary>
        /// Полезная подсказка, дополнительная информация
        /// </summary>
        public UpdateHints UpdateHints;

        #endregion

        #region Engine IDisposable

        /// <summary>
        /// Both fields must be assigned before disposal; each Dispose clears that handler's views,
        /// which drops its event subscriptions.
        /// </summary>
        public void Dispose()
        {
            ReadOnlyMaker.Dispose();
            UpdateHints.Dispose();
        }

        #endregion
    }
}
