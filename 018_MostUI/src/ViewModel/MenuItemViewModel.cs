/*
 * Binding wrapper for one navigation menu item, exposing its localised name, active flag and
 * separator visibility. Setting Model moves both subscriptions, to the item's IsActiveChanged and
 * to the static Language.CurrentChanged, from the old model to the new one. Name is looked up in
 * resources on every read, so a language change only has to announce Name.
 */
using Talritra.Application;
using Most.UI.Model;
using System;
using System.ComponentModel;
using System.Windows;

namespace Most.UI.ViewModel
{
    public class MenuItemViewModel : IDisposable, INotifyPropertyChanged
    {
        private MenuItemModel model;

        /// <summary>
        /// Clearing Model runs Unsubscribe, which releases the static language event. Until that
        /// runs, the static event keeps this wrapper referenced.
        /// </summary>
        public void Dispose()
        {
            Model = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Model

        public MenuItemModel Model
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
        /// The language subscription is tied to having a model, so a wrapper without one doesn't
        /// listen; Unsubscribe mirrors this exactly.
        /// </summary>
        private void Subscribe(MenuItemModel model)
        {
            if (model != null)
            {
                Language.CurrentChanged += OnLanguageChanged;
                model.IsActiveChanged += OnIsActiveChanged;
            }
        }

        private void Unsubscribe(MenuItemModel model)
        {
            if (model != null)
            {
                model.IsActiveChanged -= OnIsActiveChanged;
                Language.CurrentChanged -= OnLanguageChanged;
            }
        }

        #endregion Model

        #region Name

        public string Name => Talritra.Resources.Message(model?.Name);

        #endregion Name

        #region IsActive

        /// <summary>
        /// The setter writes through without notifying; the notification comes back through
        /// OnIsActiveChanged when the model raises its event.
        /// </summary>
        public bool IsActive
        {
            get => model?.IsActive ?? false;
            set
            {
                if (model != null)
                {
                    model.IsActive = value;
                }
            }
        }

        #endregion IsActive

        #region SeparatorVisibility

        /// <summary>
        /// Starts Hidden. MenuViewModel.UpdateSeparatorVisibility sets it from each item's position
        /// relative to the active item.
        /// </summary>
        public Visibility separatorVisibility = Visibility.Hidden;
        public Visibility SeparatorVisibility
        {
            get => separatorVisibility;
            set
            {
                if (separatorVisibility != value)
                {
                    separatorVisibility = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SeparatorVisibility)));
                }
            }
        }

        #endregion SeparatorVisibility

        #region Event handlers

        private void OnIsActiveChanged(object sender, bool e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive)));
        }

        private void OnLanguageChanged(object sender, Talritra.Application.Model.Language e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
        }

        #endregion Event handlers
    }
}
