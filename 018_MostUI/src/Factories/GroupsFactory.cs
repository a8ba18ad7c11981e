/*
 * Builds the modification groups panel: a fixed default list of eight groups, its view model, and
 * two handlers bound to the shared main view. Build fills in the default list only when the view
 * has no model, so a view that already has groups keeps them.
 */
using Most.Modification.Model;

using Most.UI.Handlers.Groups;
using Most.UI.View;
using Most.UI.ViewModel;

namespace Most.UI.Factories
{

    public static class GroupsFactory
    {

        public static Groups Model()
        {
            // Only Crosshair is created with true as the second argument; the other seven get
            // false.
            Groups model = new Groups
            {
                new Group("Crosshair",   true),
                new Group("HudLib",      false),
                new Group("ShipIcons",   false),
                new Group("ShipShell",   false),
                new Group("UI",          false),
                new Group("Port",        false),
                new Group("Sound",        false),
                new Group("Other",       false),
            };

            return model;
        }

        public static GroupsViewModel ViewModel(Groups model = null)
        {
            // A missing model gives a null view model rather than an empty one, so callers must
            // check for null.
            if (model == null)
            {
                return null;
            }

            return new GroupsViewModel { Model = model };
        }

        public static GroupsHandlers Handler()
        {
            // Both handlers read Context.MainView.Modifications.Groups at creation, so the
            // modifications view must exist before Handler is called. ReadOnlyMaker also receives
            // the whole modifications view and the clients view.
            return new GroupsHandlers
            {
                ReadOnlyMaker = new ReadOnlyMaker
                {
                    View = Context.MainView.Modifications.Groups,
                    Modifications = Context.MainView.Modifications,
                    Clients = Context.MainView.Clients
                },
                UpdateHints = new UpdateHints
                {
                    View = Context.MainView.Modifications.Groups,
                    Clients = Context.MainView.Clients
                }
            };
        }

        public static GroupsView Build(GroupsView view)
        {
            if (view != null && view.Model == null)
                view.Model = Model();

            return view;
        }
    }

}
