/*
 * Creates the updates settings view with a new view model that holds the given clients and window
 * options. Both arguments default to null and are stored without checks.
 */
using Talritra.Application.Model;
using Talritra.Model;

using Most.Configuration;
using Most.Engine.Model;
using Most.Game.Model;
using Most.UI.View.Settings;
using Most.UI.ViewModel;

namespace Most.UI.Factories.Settings
{
    public static class UpdatesFactory
    {
        public static UpdatesView View(Engine.Model.Clients сlients = null, MainWindowOptions options = null)
        {
            var viewmodel = new UpdatesViewModel()
            {
                WindowOptions = options,
                Clients = сlients,
            };

            var view = new UpdatesView() { ViewModel = viewmodel };

            return view;
        }
    }
}
