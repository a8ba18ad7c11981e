/*
 * A navigation menu collection that switches between three preset menu models according to State.
 * Changing State assigns the matching preset to Model. The Model setter disposes and clears the
 * old item wrappers, builds one MenuItemViewModel per item of the new model through the factory,
 * listens for its ActiveChanged, and recomputes separators. Separators are hidden on the first
 * item, on the active item and on the item right after it. ActiveName is re-announced whenever the
 * active item changes.
 */
using Talritra.Application;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Most.UI.ViewModel
{
    public class MenuViewModel : ObservableCollection<MenuItemViewModel>
    {
        private Model.NavigationMenuModel model;

        #region Model

        /// <summary>
        /// Reassigning the same model does nothing; a different one fully replaces the items,
        /// including with null, which leaves the list empty.
        /// </summary>
        public Model.NavigationMenuModel Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    Unsubscribe(model);
                    model = value;
                    Subscribe(model);
                }
            }
        }

        /// <summary>
        /// Separators are computed only after every item is added, because each item's visibility
        /// depends on its neighbour.
        /// </summary>
        private void Subscribe(Model.NavigationMenuModel model)
        {
            if (model != null)
            {
                foreach (Model.MenuItemModel item in model)
                {
                    Add(Factories.MenuItemFactory.ViewModel(item));
                }

                model.ActiveChanged += OnActiveChanged;

                UpdateSeparatorVisibility();
            }
        }

        /// <summary>
        /// Each wrapper is disposed before the list is cleared so it drops its handlers on the
        /// static language event and on its item model.
        /// </summary>
        private void Unsubscribe(Model.NavigationMenuModel model)
        {
            if (model != null)
            {
                model.ActiveChanged -= OnActiveChanged;

                foreach (var item in this)
                {
                    item.Dispose();
                }

                this.ClearItems();
            }
        }

        #endregion Model

        #region States

        /// <summary>
        /// Presets are read only when State changes. Assigning a preset while its State is already
        /// selected doesn't update Model.
        /// </summary>
        public Model.NavigationMenuModel Empty { get; set; }

        public Model.NavigationMenuModel Normal { get; set; }

        public Model.NavigationMenuModel Downloading { get; set; }

        #endregion States

        #region ActiveName

        public String ActiveName => model?.Active?.Name;

        #endregion ActiveName

        #region State

        public enum States
        {
            Unknown,
            Empty,
            Normal,
            Downloading
        }

        private States state;

        /// <summary>
        /// Unknown, and any value without a case, sets Model to null and empties the list. Setting
        /// the current State again does nothing, even if its preset has been replaced since.
        /// </summary>
        public States State
        {
            get => state;
            set
            {
                if (state != value)
                {
                    state = value;

                    switch (value)
                    {
                        case States.Empty:
                            Model = Empty;
                            break;
                        case States.Normal:
                            Model = Normal;
                            break;
                        case States.Downloading:
                            Model = Downloading;
                            break;
                        default: Model = null; break;
                    }

                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(State)));
                }
            }
        }

        #endregion State

        #region SeparatorVisibility

        /// <summary>
        /// A change of active item moves separators, so they are recomputed before ActiveName is
        /// announced.
        /// </summary>
        private void OnActiveChanged(object sender, Model.MenuItemModel e)
        {
            UpdateSeparatorVisibility();
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActiveName)));
        }

        /// <summary>
        /// For items A, B, C and D with C active: A is Hidden as the first item; B is Visible; C is
        /// Hidden and sets the flag; D is Hidden because the flag was set, which also resets it.
        /// With A active, the result is Hidden, Hidden, Visible, Visible.
        /// </summary>
        private void UpdateSeparatorVisibility()
        {
            var first = this.FirstOrDefault();
            if (first != null)
            {
                // First keep invisible
                first.SeparatorVisibility = Visibility.Hidden;
            }

            var previousActive = first?.IsActive ?? false;
            for (int i = 1; i < Count; i++)
            {
                var item = this[i];

                // If previous is active separator will be Hidden,
                // and Visible if current is active
                if (previousActive)
                {
                    item.SeparatorVisibility = Visibility.Hidden;
                    previousActive = false;
                }
                else
                {
                    if (item.IsActive)
                    {
                        item.SeparatorVisibility = Visibility.Hidden;
                        previousActive = true;
                    }
                    else
                    {
                        item.SeparatorVisibility = Visibility.Visible;
                    }
                }
            }
        }

        #endregion SeparatorVisibility
    }
}
