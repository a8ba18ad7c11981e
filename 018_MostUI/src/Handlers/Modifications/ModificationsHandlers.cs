using System;

namespace Most.UI.Handlers.Modifications
{
    /// <summary>
    /// Обработчики событий и команд
    /// </summary>
    public class ModificationsHandlers : IDisposable
    {
        #region Data
        public Selector Selector;

        /// <summary>
        /// Управляет состояниями установки со стороны панели
        /// </summary>
        public StateProcessor StateProcessor;

        /// <summary>
        /// Устанавливает обновления
        /// </summary>
        public Install Install;

        /// <summary>
        /// Управляет состояниями установки со стороны панели
        /// </summary>
        public StateMaker StateMaker;
        #endregion

        #region Engine IDisposable
        /// <summary>
        /// Selector must be assigned before disposal.
        /// </summary>
        public void Dispose()
        {
            Selector.Dispose();
        }
        #endregion
    }
}
