/*
 * Holds a first-start flag. On each real change it raises IsFirstStartChanged and pushes the value
 * to the status view model reached through Context.MainView.
 */
using Most.Background.Configurations;
using System;
using System.Windows;

namespace Most.UI.ViewModel
{
    public class ConfigurationStatusModel : Background.Configurations.Model
    {
        bool isFirstStart = false;

        public event EventHandler<bool> IsFirstStartChanged;

        public bool IsFirstStart
        {
            get
            {
                return isFirstStart;
            }
            set
            {
                // Assigning the current value returns early, so no event fires and nothing is
                // pushed.
                if (isFirstStart != value)
                {
                    isFirstStart = value;
                    IsFirstStartChanged?.Invoke(this, value);
                    Context.MainView.Clients.Status.ViewModel.IsFirstStart = value;
                }
            }
        }
    }
}
