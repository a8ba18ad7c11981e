/*
 * Keeps the calendar page's state in a StateMachine loaded with a fixed table of allowed
 * transitions, and re-raises its change events to subscribers. The usual path runs NotInitialized,
 * Loading, Authenticated, Reorganizing, Ready, with Reloading, the authentication states and
 * LoginPage on side branches. Error has no outgoing transitions, so only Reset, which forces
 * NotInitialized without checking, leaves it.
 */
using System;
using Talritra;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис управления состояниями страницы календаря.
    /// Использует конечный автомат (FSM) для контроля переходов между состояниями.
    /// </summary>
    public class CalendarStateService : ICalendarStateService
    {
        private readonly StateMachine<CalendarPageState> _fsm;

        public CalendarPageState CurrentState => _fsm.CurrentState;

        public event Action<CalendarPageState, CalendarPageState>? StateChanged;

        public CalendarStateService()
        {
            // The machine starts in NotInitialized, whose only allowed target is Loading.
            _fsm = new StateMachine<CalendarPageState>(CalendarPageState.NotInitialized);
            ConfigureTransitions();
            // Subscribing after the table is built forwards every later transition, including
            // forced ones from Reset.
            _fsm.StateChanged += OnStateChanged;
        }

        private void ConfigureTransitions()
        {
            // NotInitialized -> Loading
            _fsm.AddTransition(CalendarPageState.NotInitialized, CalendarPageState.Loading);

            // Loading -> Reloading, AuthRequired, Authenticated, Error
            _fsm.AddTransitions(CalendarPageState.Loading,
                CalendarPageState.Reloading,
                CalendarPageState.AuthRequired,
                CalendarPageState.Authenticated,
                CalendarPageState.Error);

            // Reloading -> AuthRequired, Authenticated, Error
            _fsm.AddTransitions(CalendarPageState.Reloading,
                CalendarPageState.AuthRequired,
                CalendarPageState.Authenticated,
                CalendarPageState.Error);

            // AuthRequired -> AuthInProgress, Error
            _fsm.AddTransitions(CalendarPageState.AuthRequired,
                CalendarPageState.AuthInProgress,
                CalendarPageState.Error);

            // AuthInProgress -> Authenticated, AuthRequired, Error
            _fsm.AddTransitions(CalendarPageState.AuthInProgress,
                CalendarPageState.Authenticated,
                CalendarPageState.AuthRequired,
                CalendarPageState.Error);

            // Authenticated -> Reorganizing, Error
            _fsm.AddTransitions(CalendarPageState.Authenticated,
                CalendarPageState.Reorganizing,
                CalendarPageState.Error);

            // Reorganizing -> Ready, Error
            _fsm.AddTransitions(CalendarPageState.Reorganizing,
                CalendarPageState.Ready,
                CalendarPageState.Error);

            // Ready -> AuthRequired, Error
            _fsm.AddTransitions(CalendarPageState.Ready,
                CalendarPageState.AuthRequired,
                CalendarPageState.Error);

            // Дополнительные переходы для страницы входа
            _fsm.AddTransition(CalendarPageState.AuthInProgress, CalendarPageState.LoginPage);
            // LoginPage is entered only from AuthInProgress, and leaves either back to
            // AuthInProgress or straight to Ready.
            _fsm.AddTransition(CalendarPageState.LoginPage, CalendarPageState.AuthInProgress);
            _fsm.AddTransition(CalendarPageState.LoginPage, CalendarPageState.Ready);

            // Loading -> Ready
            _fsm.AddTransition(CalendarPageState.Loading, CalendarPageState.Ready);
        }

        public void TransitionTo(CalendarPageState newState)
        {
            // The machine's bool result is dropped, so a transition missing from the table is
            // ignored silently; CanTransitionTo tells beforehand whether it will happen.
            _fsm.TransitionTo(newState);
        }

        public bool CanTransitionTo(CalendarPageState newState)
        {
            return _fsm.CanTransitionTo(newState);
        }

        public void Reset()
        {
            // ForceState skips the table, so Reset works from any state, Error included, and still
            // raises StateChanged.
            _fsm.ForceState(CalendarPageState.NotInitialized);
        }

        private void OnStateChanged(CalendarPageState oldState, CalendarPageState newState)
        {
            // Forwards the old and new state in that order.
            StateChanged?.Invoke(oldState, newState);
        }
    }
}
