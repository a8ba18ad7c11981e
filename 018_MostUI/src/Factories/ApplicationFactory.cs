using Most.UI.Handlers.Application;

using Most.UI.View.Application;
using Most.UI.ViewModel.Application;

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

        public static ApplicationHandlers Handler(ApplicationView view)
        {
            return new ApplicationHandlers
            {
                StateProcessor = new ApplicationStateProcessor { View = view }
            };
        }
    }
}
