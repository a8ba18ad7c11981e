/*
 * Keeps a list of menu items so that at most one is active and tracks it in Active. Each added
 * item's IsActiveChanged event drives the selection, and the model reports the result through
 * ActiveChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Most.UI.Model
{
    public class NavigationMenuModel : IEnumerable
    {
        private readonly List<MenuItemModel> Items = new List<MenuItemModel>();
        private MenuItemModel active;

        /// <summary>
        /// Null items are ignored. An item added while active becomes Active only if nothing is
        /// active yet; other active items are not turned off here.
        /// </summary>
        public void Add(MenuItemModel item)
        {
            if (item != null)
            {
                Items.Add(item);
                item.IsActiveChanged += OnItemIsActiveChanged;
                if (Active == null && item.IsActive)
                {
                    Active = item;
                }
            }
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        public MenuItemModel Active
        {
            get => active;
            set
            {
                if (active != value)
                {
                    active = value;
                    ActiveChanged?.Invoke(this, value);
                }
            }
        }
        public event EventHandler<MenuItemModel> ActiveChanged;

        /// <summary>
        /// Turning one item on turns every other item off. Each of those changes fires this handler
        /// again with false, and that rescan already finds the sender active, so Active ends up as
        /// the sender.
        /// </summary>
        private void OnItemIsActiveChanged(object sender, bool e)
        {
            if (e)
            {
                foreach (var item in Items)
                {
                    if (item != sender)
                    {
                        item.IsActive = false;
                    }
                }
                Active = sender as MenuItemModel;
                return;
            }

            // When an item is turned off, the last item in list order that is still active becomes
            // Active, or null if none is.
            MenuItemModel active = null;
            foreach (var item in Items)
            {
                if (item.IsActive)
                {
                    active = item;
                }
            }

            Active = active;
        }
    }
}
