/*
 * Compares what the user selected with what is installed, matching by name ignoring case, and
 * switches single modifications between the two states. GetSelectedModificationsList flattens both
 * trees, flags the differences, and regroups the items under their top-level parents. It keeps the
 * result in a static field so that a later call can restore earlier positions. The other methods
 * group a selection under the active client's configuration, find top-level parents and flatten
 * trees.
 */
namespace Most.UI.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;


    using Talritra;
    using Talritra.Application;
    using Talritra.Extensions;

    using Wpf.Ui.Controls;

    using Comparers;
    using Engine.Model;

    using Model;

    using UI.Factories;
    using UI.ViewModel;

    public static class SelectedModificationsHelper
    {
        /// <summary>
        /// Holds the groups from the last non-empty result and is shared by every call. It stays
        /// null until such a result exists.
        /// </summary>
        private static IEnumerable<ModificationGroupModel> _previousSelectedModificationsList;

        public static ObservableCollection<ModificationGroupModel> GetSelectedModificationsList(
            out bool hasUnidentifiedFiles,
            out bool hasModifiedFiles)
        {
            // The out flags stay false on every path that returns null.
            hasUnidentifiedFiles = false;
            hasModifiedFiles = false;

            var installedModsGroup = GroupViewModelExtension.ActualInstalledModsGroup();
            var installedModsList = GetPlainList(installedModsGroup);
            var selectedModsList = GetPlainList(GroupViewModelExtension.ActualSelectedModsGroup());

            // Items that are selected but not installed get IsReady true and IsInstalled false.
            // Except yields each name only once.
            var disabledModifications = selectedModsList.Except(installedModsList, new NameComparer());
            foreach (var disabled in disabledModifications)
            {
                disabled.IsReady = true;
                disabled.IsInstalled = false;
            }

            // Maps each installed-only item whose top parent also has selected items to its
            // earlier index (-1 if unknown) and that parent's name. These items are inserted after
            // the groups are built.
            var parentsList = new Dictionary<ModificationItemModel, Tuple<int, string>>();
            // Except is deferred, so this sequence is evaluated again when the flat list is built
            // below.
            var enabledModifications = installedModsList.Except(selectedModsList, new NameComparer());
            foreach (var enabled in enabledModifications)
            {
                enabled.IsReady = false;
                enabled.IsInstalled = true;
                var topParent = GetTopParent(enabled);
                // Suppose installed-only item "A" sits under group "G". If any selected item's top
                // parent is named "g", A is held back for insertion into that group. Otherwise A
                // goes into the flat list with the selected items.
                if (selectedModsList.Select(mod => GetTopParent(mod).Name)
                    .Distinct().Contains(topParent.Name, StringComparer.InvariantCultureIgnoreCase))
                {
                    var index = -1;
                    // Every previous group is scanned, so the last group that contains the name
                    // sets the index. This name match is case-sensitive, and the index counts that
                    // group's direct children.
                    foreach (var prevGroup in _previousSelectedModificationsList ?? Enumerable.Empty<ModificationGroupModel>())
                    {
                        var enabledNames = prevGroup.Select(mod => mod.Name).ToList();
                        if (enabledNames.Contains(enabled.Name))
                        {
                            index = enabledNames.IndexOf(enabled.Name);
                        }
                    }
                    parentsList.Add(enabled, new Tuple<int, string>(index, topParent.Name));
                }
            }

            // Merges the selected items with the installed-only items that were not held back,
            // grouped by top parent.
            var flatList = selectedModsList.Concat(enabledModifications.Except(parentsList.Keys)).GroupBy(mod => GetTopParent(mod));
            var result = new List<ModificationGroupModel>();

            foreach (var item in flatList)
            {
                // Keys that are not ModificationGroupModel are skipped together with their items.
                if (item.Key is ModificationGroupModel group)
                {
                    // The parent group object is reused: its old children are cleared and replaced
                    // by the flat items.
                    group.Clear();
                    item.ForEach(mod => group.Add(mod));
                    result.Add(group);
                }
            }

            foreach (var mod in parentsList)
            {
                var item = mod.Key;
                var index = mod.Value.Item1;
                var parentName = mod.Value.Item2;
                // If no built group has the parent's name, the held-back item is dropped.
                var parent = result.Find(res => res.Name.Equals(parentName, StringComparison.InvariantCultureIgnoreCase));
                if (parent == null)
                {
                    continue;
                }
                // With 5 items in the parent, index 2 inserts at position 2 and index 7 appends.
                // Index 5 inserts at the end, and -1 appends.
                if (index == -1 || index > parent.Count)
                {
                    parent.Add(item);
                }
                else
                {
                    parent.Insert(index, item);
                }
            }

            // With no groups the method returns null, and the static field keeps its earlier
            // value.
            if (result == null || result.Count == 0)
            {
                return null;
            }

            // Both flags come from the installed group, not the selected one.
            hasUnidentifiedFiles = installedModsGroup.HasUnidentifiedFiles;
            hasModifiedFiles = installedModsGroup.HasModifiedFilesFiles;
            _previousSelectedModificationsList = result;
            return new ObservableCollection<ModificationGroupModel>(result);
        }

        /// <summary>
        /// Flips one item's ready state in the model and mirrors it in the matching item of a view
        /// model generated for the item's top-level parent. Null input does nothing.
        /// </summary>
        public static void SwitchModificationState(Client Client, ModificationItemModel modToUncheck)
        {
            if (modToUncheck == null)
            {
                return;
            }
            var parentModel = GetTopParent(modToUncheck);

            var generatedViewModel = ModificationsItemFactory.Generate(Language.Name, parentModel.Name, Client);
            var globalViewModel = Context.MainView.Modifications.ViewModel;
            if (generatedViewModel.Name.Equals(globalViewModel.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                //Сравниваем по имени, т.к. вью моделей со ссылками может быть несколько
                generatedViewModel = globalViewModel;
            }
            //Здесь ищем в генерируемом вью, т.к. может быть нужно показать моды на другом клиенте
            var selectedMod = generatedViewModel.Find(modToUncheck.Name);
            // Suspend and Resume bracket both the view changes and the model switch.
            selectedMod?.Suspend();
            // Status is seeded from the model's IsReady before switching, so view and model start
            // from the same state. A mod missing from the view only switches in the model.
            if (modToUncheck.IsReady)
            {
                selectedMod?.Status = ModificationsItemViewModel.ItemStatus.Checked;
            }
            else
            {
                selectedMod?.Status = ModificationsItemViewModel.ItemStatus.Unchecked;
            }
            // Only enabled leaf items in the view switch their seeded status, keeping them in step
            // with SwitchReadyState below.
            if (selectedMod != null && selectedMod.IsEnabled && selectedMod.IsLeaf)
            {
                selectedMod.SwitchStatus(); // нужно для того чтобы перетянуть статус 
            }
            // The model switches even when no view item was found.
            modToUncheck.SwitchReadyState();
            selectedMod?.Resume();
        }

        /// <summary>
        /// The active client's selected modifications, grouped for display (presets: the selection
        /// a new preset would hold).
        /// </summary>
        public static ModificationGroupsModel GetSelectedOnlyModifications()
        {
            // Any missing link in the chain passes null to the overload below.
            return GetSelectedOnlyModifications(Context.MainView?.Clients.Active?.Modifications?.Selected);
        }

        /// <summary>
        /// The given modifications grouped under the active client's configuration, without
        /// looking at the files on disk (they need not be installed). Null while there is no main
        /// view or no active client.
        /// </summary>
        public static ModificationGroupsModel GetSelectedOnlyModifications(this global::Most.Modification.Model.Modifications modifications)
        {
            // MainView is checked here because ActiveClient reads it without a null check.
            if (Context.MainView == null)
            {
                return null;
            }

            var activeClient = ActiveClient();
            if (activeClient == null)
            {
                return null;
            }

            var group = new ModificationGroupsModel();
            group.FillGroup(ConfigurationsFactory.Select(activeClient), modifications, activeClient, false, false, false, false);
            return group;
        }

        private static Client ActiveClient()
        {
            return Context.MainView.Clients.Active;
        }

        /// <summary>
        /// A preset's stored modifications as a selection model.
        /// </summary>
        public static global::Most.Modification.Model.Modifications Generate(this List<global::Most.Game.Model.Raw.Modification> modifications)
        {
            return global::Most.Modification.Factory.Model.Modifications.Generate(modifications);
        }

        /// <summary>
        /// Climbs Parent until it reaches null, so an item without a parent is its own top parent.
        /// The item itself must not be null.
        /// </summary>
        internal static ModificationItemModel GetTopParent(ModificationItemModel item)
        {
            if (item.Parent == null)
            {
                return item;
            }
            else
            {
                return GetTopParent(item.Parent);
            }
        }

        /// <summary>
        /// На вход подаеться иерархический список
        /// Возвращает плоский список исключая повторяющиеся элементы
        /// </summary>
        public static IList<T> GetPlainList<T>(IEnumerable<T> parent)
            where T : ModificationItemModel
        {
            // Disabled items are skipped along with their whole subtree. Modification items are
            // added without looking inside them, and other items are descended into. Distinct uses
            // default equality, not NameComparer.
            var plainList = new List<T>();

            if (parent == null)
            {
                return plainList;
            }

            foreach (var item in parent)
            {
                if (!item.Enabled)
                {
                    continue;
                }

                if (item.IsModification)
                {
                    plainList.Add(item);
                    continue;
                }

                plainList.AddRange(GetPlainList(item.Cast<T>()));
            }

            return plainList.Distinct().ToList();
        }

        /// <summary>
        /// Keeps groups as well as leaves, in pre-order: each enabled item comes before its enabled
        /// descendants. For example, group G with leaves a and b gives G, a, b.
        /// </summary>
        public static IList<T> GetPlainListAllItems<T>(IEnumerable<T> parent)
            where T : ModificationItemModel
        {
            var plainList = new List<T>();

            if (parent == null)
            {
                return plainList;
            }

            foreach (var item in parent)
            {
                if (!item.Enabled)
                {
                    continue;
                }

                plainList.Add(item);
                plainList.AddRange(GetPlainListAllItems((IEnumerable<T>)item));
            }

            return plainList.Distinct().ToList();
        }
    }
}
