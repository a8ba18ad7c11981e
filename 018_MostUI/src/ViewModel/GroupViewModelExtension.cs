/*
 * Builds grouped UI models of the active client's modifications, either from its Actual list or
 * its Selected list, by pairing the client's configuration with that list and handing both to
 * ModificationGroupsModel.FillGroup. Both builders read the active client from Context.MainView
 * and return null when there is none. The count helper then looks up one group from the selected
 * set by name.
 */
using Most.Configuration.Model;
using Most.Engine.Model;
using Most.Modification.Model;
using Most.UI.Factories;
using Most.UI.Model;
using Most.UI.View;

using System.Linq;

namespace Most.UI.ViewModel
{
    public static class GroupViewModelExtension
    {
        public static ModificationGroupsModel ActualInstalledModsGroup(
            bool showTopParentName = false,
            bool checkFiles = true)
        {
            var group = new ModificationGroupsModel();
            Client activeClient = Context.MainView.Clients.Active;
            // With no active client the result is null rather than an empty group, so callers must
            // null-check it.
            if (activeClient == null)
            {
                return null;
            }

            Configuration.Model.Configuration configuration =
                ConfigurationsFactory.Select(activeClient);
            // Modifications may be null; the resulting null list is passed straight to FillGroup.
            Most.Modification.Model.Modifications mods = activeClient.Modifications?.Actual;

            group.FillGroup(
                configuration,
                mods,
                activeClient,
                false,
                showTopParentName,
                false,
                checkFiles);
            return group;
        }

        public static int ActualSelectedModsCount(this GroupViewModel groupVM)
        {
            var group = ActualSelectedModsGroup();
            // This uses the selected set with default arguments, so checkFiles is true. It matches
            // item.Name against groupVM.Key, and gives 0 when there is no active client or no
            // matching group.
            return group?.FirstOrDefault(item => item.Name.Equals(groupVM.Key))?.Count ?? 0;
        }

        public static ModificationGroupsModel ActualSelectedModsGroup(
            bool showTopParentName = false,
            bool checkFiles = true)
        {
            var group = new ModificationGroupsModel();
            Client activeClient = Context.MainView.Clients.Active;
            if (activeClient == null)
            {
                return null;
            }

            Configuration.Model.Configuration configuration =
                ConfigurationsFactory.Select(activeClient);
            // This mirrors ActualInstalledModsGroup, except that it reads Selected instead of
            // Actual.
            Most.Modification.Model.Modifications mods = activeClient.Modifications?.Selected;

            group.FillGroup(
                configuration,
                mods,
                activeClient,
                false,
                showTopParentName,
                false,
                checkFiles);
            return group;
        }
    }
}
