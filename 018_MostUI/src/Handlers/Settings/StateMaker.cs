/*
 * Follows the trace-route model of whichever TraceRouteView is assigned. Setting View moves the
 * StateChanged subscription from the previous model to the new view's model and processes the
 * current state at once. Each later state change runs the same processing. Dispose sets View to
 * null, which only detaches the model.
 */
using System;
using Talritra;
using Most.UI.Factories.Settings;
using Most.UI.View.Settings;
using Most.UI.ViewModel.Settings;

namespace Most.UI.Handlers.Settings
{
    using Model = Most.Background.TraceRoute.Model;

    /// <summary>
    /// Reacts to the trace-route model: Trace starts the tracer, and every state rebuilds the
    /// report the page shows.
    /// </summary>
    public class StateMaker : IDisposable
    {
        #region Data
        private TraceRouteView view;
        private Model model;
        #endregion

        #region Engine IDisposable
        public void Dispose()
        {
            View = null;
        }
        #endregion

        #region Properties
        public TraceRouteView View
        {
            get { return view; }
            set
            {
                if (!ReferenceEquals(view, value))
                {
                    view = value;
                    // The model is read from the view once, here. If the view's Model is replaced
                    // later, the handler keeps the model it attached.
                    Attach(view?.Model);
                }
            }
        }
        #endregion

        #region Private Methods
        private void Attach(Model value)
        {
            // Detaching first means a replaced model no longer triggers Process.
            if (model != null)
            {
                model.StateChanged -= OnStateChanged;
            }

            model = value;

            if (model != null)
            {
                model.StateChanged += OnStateChanged;
                // Because processing runs on attach, a model already in Trace starts tracing
                // immediately.
                Process();
            }
        }

        private void OnStateChanged(object sender, Model.States e) => Process();

        private void Process()
        {
            Logger.Log($"=== [Most.UI.Settings.Handler.{nameof(StateMaker)}] current state : {model.State} ===");

            if (model.State == Model.States.Trace)
            {
                Background.TraceRoute.Storage.Trace(model);
            }

            // The report is rebuilt for every state, Trace included. It is written only when the
            // DataContext is a TraceRouteViewModel; otherwise nothing is shown.
            if (View?.DataContext is TraceRouteViewModel viewModel)
            {
                viewModel.TraceRoute = TraceRouteFactory.Generate(model);
            }
        }
        #endregion
    }
}
