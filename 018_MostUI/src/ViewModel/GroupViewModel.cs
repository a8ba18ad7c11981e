/*
 * Counts how many of a group's modifications are flagged as updated. On first use it generates the
 * group's item tree for the current language, the group Key and the active client, then flattens
 * it depth-first into the enabled leaf items. That list is cached for the life of the instance and
 * is never rebuilt, so later language or client changes don't reach it. Hint is a plain notifying
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talritra.Application;
using Talritra.Control.ViewModel;
using Most.Modification.Model;
using Most.UI.Factories;

namespace Most.UI.ViewModel
{
    public class GroupViewModel : ImageItem<Group>
    {
        private IList<ModificationsItemViewModel> _groupMods;
        private int _newItemsCount;

        public GroupViewModel(Group model) : base(model)
        { }

        /// <summary>
        /// Recounted on every read, but it raises no change notification;
        /// GroupsViewModel.UpdateActiveGroupIsUpdatedState triggers the re-read. For example, five
        /// cached items of which two are IsUpdated give 2, and an empty list gives 0.
        /// </summary>
        public int NewItemsCount
        {
            get
            {
                var mods = GetGroupMods();
                if (mods == null || mods.Count == 0)
                {
                    _newItemsCount = 0;
                }
                else
                {
                    _newItemsCount = GetGroupMods()
                        .Where(mod => mod.IsUpdated)
                        .Count();
                }
                
                return _newItemsCount;
            }
        }

        /// <summary>
        /// An item that is both a leaf and enabled is kept. Any other item is descended into by
        /// casting its children to T, so a disabled leaf contributes only whatever children it
        /// enumerates. Distinct removes items reached more than once, using default equality. A
        /// null parent yields an empty list.
        /// </summary>
        private static IList<T> GetPlainList<T>(IEnumerable<T> parent) where T : ModificationsItemViewModel
        {
            List<T> mods = new List<T>();
            if (parent == null)
            {
                return mods;
            }
            foreach (T m in parent)
            {
                if (m.IsLeaf && m.IsEnabled)
                {
                    mods.Add(m);
                }
                else
                {
                    mods.AddRange(
                        GetPlainList(m.Cast<T>())
                        );
                }
            }
            return mods.Distinct().ToList();
        }

        /// <summary>
        /// Generated lazily on the first call, and the cached list is returned from then on.
        /// </summary>
        private IList<ModificationsItemViewModel> GetGroupMods()
        {
            if (_groupMods == null)
            {
                var groupItemViewModel = ModificationsItemFactory.Generate(
                    Language.Name,
                    Key,
                    Context.MainView.Clients.Active);
                _groupMods = GetPlainList(groupItemViewModel).ToList();
            }
            return _groupMods;
        }

        #region Hint
        private string hint;

        public string Hint
        {
            get { return hint; }
            set
            {
                if (hint != value)
                {
                    hint = value;
                    OnPropertyChanged(nameof(Hint));
                }
            }
        }
        #endregion Hint
    }
}
