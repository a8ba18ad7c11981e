/*
 * Code-behind for the settings page, which hosts a single swappable child view and a command that
 * returns to the modifications page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talritra.Control;
using Most.UI.Commands;
using Most.UI.Helpers.Infrastructure;

namespace Most.UI.View
{
    /// <summary>
    /// Interaction logic for SettingsMainView.xaml
    /// </summary>
    public partial class SettingsMainView : UserControl, IView
    {
        public SettingsMainView()
        {
            InitializeComponent();
        }

        public UIElement Context
        {
            // Holds at most one child: the getter returns the first one or null, and the setter
            // clears the holder before adding.
            get => ViewHolder.Children.Count <= 0 ? null : ViewHolder.Children[0];
            set
            {
                ViewHolder.Children.Clear();
                if (value != null)
                {
                    ViewHolder.Children.Add(value);
                }

                // Asks WPF to re-evaluate commands' CanExecute, since swapping the hosted view can
                // change which commands apply.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// A new RelayCommand is built on each read; running it selects the modifications
        /// navigation item.
        /// </summary>
        public ICommand SettingsReturnClickCommand => new RelayCommand(SettingsReturnClick);

        private void SettingsReturnClick()
        {
            NavigationMenuCommands.SelectModificationsItem.Execute(null);
        }
    }
}
