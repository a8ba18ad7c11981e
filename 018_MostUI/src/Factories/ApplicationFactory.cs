using Most.UI.Handlers.Application;

using Most.UI.View.Application;

namespace Most.UI.Factories
{
    public static class ApplicationFactory
    {
        public static ApplicationView View()
        {
            ApplicationView view = new ApplicationView();
            // The status model is updated here, before a handler is attached. Assigning View in
            // Handler runs the step for the current state immediately.
            view.Status.UpdateModel();
            return view;
        }

        public static Handlers.Application.ApplicationHandlers Handler(ApplicationView view)
        {
            return new Handlers.Application.ApplicationHandlers
            {
                // The registered processor already drives this view (MainView set its View); a second
                // one on the same view would run every step twice.
                StateProcessor = Talritra.ServiceLocator.GetService<ApplicationStateProcessor>()
            };
        }
    }
}
