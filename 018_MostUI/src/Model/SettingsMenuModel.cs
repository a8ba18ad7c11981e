/*
 * Keeps the settings menu items, allows at most one to be active at a time, and finds items by
 * name. Items report activation through IsActiveChanged. This model turns the other items off and
 * publishes the selection through Active and ActiveChanged. The named properties look items up
 * through the string indexer using the key constants in Names.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Most.UI.Model
{
    public class SettingsMenuModel: IEnumerable
    {
        private MenuItemModel active;
        private List<MenuItemModel> Items = new List<MenuItemModel>();
        /// <summary>
        /// These keys must equal the Name of the items added, or the matching named property
        /// returns null.
        /// </summary>
        public static class Names
        {
            public const string Updates = "Settings.Menu.Item.Updates";
            public const string Settings = "Settings.Menu.Item.Settings";
            public const string Information = "Settings.Menu.Item.Information";
            public const string TraceRoute = "Settings.Menu.Item.TraceRoute";
        }

        /// <summary>
        /// Null items are skipped. An already active item is taken as Active only if no active item
        /// has been recorded yet.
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
        /// A linear search in insertion order. With duplicate names the first match wins, and an
        /// unknown name returns null rather than throwing.
        /// </summary>
        public MenuItemModel this[string name] 
        { 
            get
            {
                foreach(MenuItemModel item in this)
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Each of these properties searches again on every read, so an item added later is found
        /// without any refresh.
        /// </summary>
        public MenuItemModel Settings { get => this[Names.Settings]; }

        public MenuItemModel Information { get => this[Names.Information]; }

        public MenuItemModel Updates { get => this[Names.Updates]; }

        public MenuItemModel TraceRoute { get => this[Names.TraceRoute]; }

        /// <summary>
        /// When an item turns on, the others are switched off, which re-enters this handler with
        /// false. Active then settles on the sender, because its field was set before the event was
        /// raised.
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

            // When an item turns off, the remaining active item that is last in the list is
            // chosen, or null when none remains active.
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
