using System;
using System.Collections.Generic;
using Talritra;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Generic конечный автомат (Finite State Machine).
    /// Контролирует переходы между состояниями с валидацией.
    /// </summary>
    /// <typeparam name="T">Тип состояния (должно быть enum)</typeparam>
    public class StateMachine<T> where T : struct, Enum
    {
        private T _currentState;
        /// <summary>
        /// Maps each source state to its allowed targets. A state with no entry has no way out.
        /// </summary>
        private readonly Dictionary<T, HashSet<T>> _transitions;

        /// <summary>
        /// Текущее состояние.
        /// </summary>
        public T CurrentState => _currentState;

        /// <summary>
        /// Событие изменения состояния.
        /// </summary>
        public event Action<T, T>? StateChanged;

        /// <summary>
        /// Создает новый экземпляр конечного автомата с начальным состоянием.
        /// </summary>
        /// <param name="initialState">Начальное состояние</param>
        public StateMachine(T initialState)
        {
            _currentState = initialState;
            _transitions = new Dictionary<T, HashSet<T>>();
        }

        /// <summary>
        /// Добавляет разрешенный переход из одного состояния в другое.
        /// </summary>
        /// <param name="from">Исходное состояние</param>
        /// <param name="to">Целевое состояние</param>
        public void AddTransition(T from, T to)
        {
            if (!_transitions.ContainsKey(from))
            {
                // Targets sit in a HashSet, so adding the same transition twice is harmless.
                _transitions[from] = new HashSet<T>();
            }
            _transitions[from].Add(to);
        }

        /// <summary>
        /// Добавляет разрешенные переходы из одного состояния в несколько других.
        /// </summary>
        /// <param name="from">Исходное состояние</param>
        /// <param name="toStates">Целевые состояния</param>
        public void AddTransitions(T from, params T[] toStates)
        {
            foreach (var toState in toStates)
            {
                AddTransition(from, toState);
            }
        }

        /// <summary>
        /// Проверяет, возможно ли переход в новое состояние.
        /// </summary>
        /// <param name="newState">Целевое состояние</param>
        /// <returns>True, если переход возможен</returns>
        public bool CanTransitionTo(T newState)
        {
            // A missing key means no moves. Staying in the same state is allowed only if that
            // self-transition was added.
            return _transitions.ContainsKey(_currentState) &&
                   _transitions[_currentState].Contains(newState);
        }

        /// <summary>
        /// Выполняет переход в новое состояние с валидацией.
        /// </summary>
        /// <param name="newState">Целевое состояние</param>
        /// <returns>True, если переход успешен</returns>
        public bool TransitionTo(T newState)
        {
            if (!CanTransitionTo(newState))
            {
                // A refused move changes nothing, writes no log and raises no event.
                return false;
            }

            var oldState = _currentState;
            // The state is updated before the event, so handlers already see CurrentState equal to
            // newState.
            _currentState = newState;

            Logger.Log($"[Calendar state]: {oldState} -> {newState}");

            StateChanged?.Invoke(oldState, newState);
            return true;
        }

        /// <summary>
        /// Принудительно указывает новое состояние без проверки переходов.
        /// </summary>
        /// <param name="newState">Новое состояние</param>
        public void ForceState(T newState)
        {
            // Skips both validation and logging, and raises the event even when the state does not
            // change.
            var oldState = _currentState;
            _currentState = newState;
            StateChanged?.Invoke(oldState, newState);
        }
    }
}
