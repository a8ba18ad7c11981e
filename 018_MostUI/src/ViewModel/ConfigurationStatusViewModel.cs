/*
 * Extends the base configuration view model with a first-start flag, relaying the model's
 * IsFirstStartChanged event as a property change. It also exposes the clients menu item from the
 * main window's menu.
 */
using Most.Background.Application;
using Most.Background.Configurations;
using Most.UI.Model;
using System;

namespace Most.UI.ViewModel
{
    public class ConfigurationStatusViewModel : Background.Configurations.ViewModel
    {
        public ConfigurationStatusViewModel(ConfigurationStatusModel model,
                                Background.Model downloadProgress)
                                : base(model, downloadProgress)
        {

        }

        protected override void Subscribe(Background.Configurations.Model status)
        {
            base.Subscribe(status);

            // The extra handler is attached after the base subscription and only for a non-null
            // status, which is cast to ConfigurationStatusModel.
            if (status != null)
            {
                (status as ConfigurationStatusModel).IsFirstStartChanged += OnIsFirstStartChanged;
            }
        }

        protected override void Unsubscribe(Background.Configurations.Model status)
        {
            base.Unsubscribe(status);

            if (status != null)
            {
                (status as ConfigurationStatusModel).IsFirstStartChanged -= OnIsFirstStartChanged;
            }
        }

        public bool IsFirstStart
        {
            // Reads false when there is no status or it is not a ConfigurationStatusModel; the
            // setter instead writes straight through to the cast model.
            get { return (status as ConfigurationStatusModel)?.IsFirstStart ?? false; }
            set { (status as ConfigurationStatusModel).IsFirstStart = value; }
        }

        public MenuItemModel MenuItem { get { return Context.MainView.MainWindow.Menu.Clients; } }

        private void OnIsFirstStartChanged(object sender, bool e)
        {
            OnPropertyChanged(nameof(IsFirstStart));
        }
    }
}
