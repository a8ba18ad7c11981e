/*
 * Recomputes the modifications view's state and metrics whenever its model is replaced or updated,
 * but only while the view is in a resting state. Both model events lead to Update, which gets a
 * new state from ModificationsFactory.State using the model, the configuration's names and its
 * hash-code rules. State and Metrics pass straight through to the view. Dispose does nothing, so
 * handlers are detached only by setting View to null.
 */
using System;
using System.Collections.Generic;
using Talritra.Application;
using Most.Background.Modifications;
using Most.Game.Model;
using Most.Engine.Model;
using Most.UI.Factories;
using Most.UI.View;

namespace Most.UI.Handlers.Modifications
{
    public class StateMaker : IDisposable
    {
        private ModificationsView view;

        #region Engine IDisposable

        public void Dispose()
        {
        }
        #endregion

        #region Properties

        public ModificationsView View
        {
            get { return view; }
            set
            {
                if (!ReferenceEquals(view, value))
                {
                    Unsubscribe(view);
                    view = value;
                    Subscribe(view);
                    // Update is skipped when the view is cleared, because State and Model read
                    // View without a null check.
                    if (view != null)
                        Update();
                }
            }
        }

        private void Subscribe(ModificationsView modifications)
        {
            if (modifications != null)
            {
                // Both events share one handler, so a replaced model and an updated one are
                // treated alike.
                modifications.ModelChanged += OnModificationsChanged;
                modifications.ModelUpdated += OnModificationsChanged;
            }
        }

        private void Unsubscribe(ModificationsView modifications)
        {
            if (modifications != null)
            {
                modifications.ModelUpdated -= OnModificationsChanged;
                modifications.ModelChanged -= OnModificationsChanged;
            }
        }

        /// <summary>
        /// Модификации которыми управляем
        /// </summary>
        public Engine.Model.Modifications Model => View.Model;

        /// <summary>
        /// Правила построения хеш-кодов
        /// </summary>
        public HashCodeRules HashCodeRules => Model?.Client?.Configuration?.HashCodeRules;

        /// <summary>
        /// Именнованные наборы модификаций
        /// </summary>
        public HashSet<string> Names => View.Client?.Configuration?.Names;

        /// <summary>
        /// Состояние элемента управления.
        /// </summary>
        /// <remarks>
        /// Последовательность состояний: <see cref="States.Ready" />, <see cref="States.Install" />, 
        /// <see cref="States.Installing" />, <see cref="States.Installed" />.
        /// </remarks>
        public States State
        {
            // State, Metrics, Model and Names throw when no view is attached.
            get { return View.State; }
            set
            {
                View.State = value;
            }
        }

        public Most.Modification.Install.Model Metrics
        {
            get { return View.Metrics; }
            set
            {
                View.Metrics = value;
            }
        }

        /// <summary>
        /// Without a model, the panel counts as read-only.
        /// </summary>
        public bool IsReadOnly => Model?.IsReadOnly ?? true;

        #endregion

        #region Event Handlers

        private void OnModificationsChanged(object sender, Engine.Model.Modifications e)
        {
            Update();
        }

        private void Update()
        {
            // Only Unknown, Ready, Changed, InternetError and CancelledByUser are recalculated. In
            // any other state the current state is kept, so a model change during installation
            // does not overwrite it.
            switch (State)
            {
                case States.Unknown:
                case States.Ready:
                case States.Changed:
                case States.InternetError:
                case States.CancelledByUser:
                    // Metrics is set before State so that code reacting to the state change reads
                    // matching metrics. Example: a model update while Installing falls through the
                    // switch and changes neither.
                    var st = Factories.ModificationsFactory.State(Model, Names, HashCodeRules, out Most.Modification.Install.Model metrics);
                    Metrics = metrics;
                    State = st;
                    break;
            }
        }
        #endregion
    }
}
