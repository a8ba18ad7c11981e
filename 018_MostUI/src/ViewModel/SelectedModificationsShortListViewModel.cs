/*
 * Drives the right-hand short list of selected groups and mods. UpdateList rebuilds SelectedMods
 * through SelectedModificationsHelper and sets a warning text for unidentified or modified files;
 * assigning SelectedMods recomputes HasItems. The constructor subscribes to language and settings
 * changes, which refresh the group entries and the install checkbox. The checkbox reads and writes
 * the current settings through the settings service and saves them for the client of the
 * modifications model. Commands toggle a mod's state, or open client selection with the active
 * client expanded.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Talritra;
using Talritra.Application;
using Talritra.Extensions;
using Most.Common.Services.NavigationService;
using Most.Engine.Model;
using Most.Engine.Services;
using Most.UI.Helpers;
using Most.UI.Helpers.Infrastructure;
using RelayCommand = Most.UI.Helpers.Infrastructure.RelayCommand;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.Model;

namespace Most.UI.ViewModel
{
    /// <summary>
    /// ViewModel для ShortListView,
    /// Отображение выбранных групп/модов в правом списке во вкладке Мoдификации
    /// </summary>
    public class SelectedModificationsShortListViewModel : ViewModelBase
    {
        #region Private Fields

        private ObservableCollection<ModificationGroupModel> _selectedMods;

        private bool _hasItems;

        /// <summary>
        /// Resolved from the ServiceLocator on every access rather than stored.
        /// </summary>
        private ISettingsService _settingsService => ServiceLocator.GetService<ISettingsService>();
                
        private string hasOtherFilesControlMessage;

        #endregion
        
        #region Construction
        
        public SelectedModificationsShortListViewModel()
        {
            Language.CurrentChanged += OnLanguageChanged;
            _settingsService.SettingsChanged += OnSettingsChanged;
        }

        /// <summary>
        /// Any settings change re-raises the checkbox property so that the view reads the value
        /// again.
        /// </summary>
        private void OnSettingsChanged(object sender, Engine.Model.Settings e)
        {
            NotifyOfPropertyChange(nameof(DeleteModConfigurationFilesOnInstall));
        }
        
        /// <summary>
        /// Состояние чечбокса для удаления/сохранения файлов конфигурации перед распаковкой модификаций.
        /// </summary>
        public bool DeleteModConfigurationFilesOnInstall
        {
            get => _settingsService.CurrentSettings.DeleteModConfigurationFilesOnInstall;
            set
            {
                if (_settingsService.CurrentSettings.DeleteModConfigurationFilesOnInstall != value)
                {
                    // The current settings are changed in place first, so the getter already
                    // returns the new value. A clone with the same value is then passed to
                    // SaveSettings together with Client, which is null when the modifications
                    // model is not set.
                    _settingsService.CurrentSettings.DeleteModConfigurationFilesOnInstall = value;

                    var clone = _settingsService.CurrentSettings.Clone();
                    clone.DeleteModConfigurationFilesOnInstall = value;
                    _settingsService.SaveSettings(clone, Client);
                    NotifyOfPropertyChange(nameof(DeleteModConfigurationFilesOnInstall));
                }
            }
        }


        #endregion

        #region Public Properties and Commands

        public ObservableCollection<ModificationGroupModel> SelectedMods
        {
            get => _selectedMods;
            set
            {
                // HasItems is recomputed only when SetAndNotify returns true, so it reflects the
                // count at the moment of assignment. A null or empty collection gives false.
                if (this.SetAndNotify(ref _selectedMods, value))
                    {
                        HasItems = _selectedMods != null && _selectedMods.Count > 0;
                    }
            }
        }

        public bool HasItems
        {
            get => _hasItems;
            set => this.SetAndNotify(ref _hasItems, value);
        }

        public string HasOtherFilesControlMessage
        {
            get => hasOtherFilesControlMessage;
            set => this.SetAndNotify(ref hasOtherFilesControlMessage, value);
        }

        private Client Client => Context.MainView.Modifications.Model?.Client;

        /// <summary>
        /// Each read creates a new command object.
        /// </summary>
        public ICommand HasOtherFilesClickCommand => new RelayCommand(HasOtherFilesClick);

        public ICommand OnModActionCommand => new RelayCommand<ModificationItemModel>(OnModAction);

        /// <summary>
        /// Declared async void, so any failure during navigation or the client lookup is caught and
        /// logged here instead of reaching the caller.
        /// </summary>
        private async void HasOtherFilesClick()
        {
            try
            {
                await ServiceLocator.GetService<INavigationService>()?.NavigateToAsync(NavigationDirection.ClientSelection);
                
                // Stops quietly if the clients view's data context is not a ClientsViewModel or if
                // no client is active; otherwise the first active client is expanded.
                if (Context.MainView.Clients.DataContext is not ClientsViewModel clientsViewModel)
                {
                    return;
                }

                var activeClient = clientsViewModel.FirstOrDefault(client => client.IsActive);
                if (activeClient == null)
                {
                    return;
                }

                activeClient.IsExpanded = true;
            }
            catch (Exception ex)
            {
                Logger.Log($"Ошибка при переходе на вкладку выбора клиета: {ex.Message}");
            }
        }
        
        private void OnModAction(ModificationItemModel item)
        {
            // A null parameter from the view is ignored.
            if (item == null)
            {
                return;
            }

            SelectedModificationsHelper.SwitchModificationState(Client, item);
        }
        
        #endregion

        #region Private Methods

        private void UpdateSelectedModsList()
        {
            try
            {
                // Both flags come from the same call that builds the list. If that call throws,
                // SelectedMods and the message keep their previous values.
                SelectedMods = SelectedModificationsHelper.GetSelectedModificationsList(
                    out bool hasUnidentifiedFiles,
                    out bool hasModifiedFiles);

                UpdateOtherFilesControl(
                    hasUnidentifiedFiles,
                    hasModifiedFiles);
            }

            catch (Exception ex)
            {
                Logger.Log("Не удалось обновить правый список модификаций", ex);
            }
        }

        private void UpdateOtherFilesControl(bool hasUnidentifiedFiles, bool hasModifiedFiles)
        {
            // Example: unidentified true and modified false gives the unidentified-files message,
            // both true gives the combined message, and neither clears the text to empty.
            if (!hasUnidentifiedFiles && !hasModifiedFiles)
            {
                this.HasOtherFilesControlMessage = string.Empty;
                return;
            }

            this.HasOtherFilesControlMessage = hasUnidentifiedFiles && hasModifiedFiles
                ? Resources.Message("Modifications.UnidentifiedOrModifiedFilesDetected.Message")
                : hasUnidentifiedFiles
                    ? Resources.Message("Modifications.UnidentifiedFilesDetected.Message")
                    : Resources.Message("Modifications.ModifiedFilesDetected.Message");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the list; errors are logged inside rather than thrown.
        /// </summary>
        public void UpdateList()
        {
            UpdateSelectedModsList();
        }
        
        #endregion

        #region Private Methods
        
        private void OnLanguageChanged(object sender, Talritra.Application.Model.Language e)
        {
            // The pattern also covers a null collection.
            if (SelectedMods is not { Count: > 0 })
            {
                return;
            }
            
            // Calls Update on each existing group; the list itself is not rebuilt here.
            SelectedMods.ForEach(item => item.Update());
        }

        #endregion
    }
}
