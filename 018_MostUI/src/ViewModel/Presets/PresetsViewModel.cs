/*
 * Backs the presets panel. It keeps the list of saved mod presets, marks the one that matches the
 * current mods as applied, and runs the save, apply, import, edit, share, delete and composition
 * actions through dialogs and the presets provider. On the first view load it subscribes to the
 * state processor and to the active client's modification events, loads the presets, restores the
 * applied preset from the GUID stored in settings, and converts the selected and installed
 * modifications into raw lists. Those lists are compared with each preset through
 * IsModificationsEquals to decide which preset is applied and to refuse duplicate saves. The
 * AppliedPreset setter keeps the IsApplied flags and the stored GUID in step. IsLoading holds that
 * state steady from ApplyPreset until the state processor reports Installed or an error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Talritra;
using Talritra.Application;
using Talritra.Application.Enums;
using Talritra.Application.Interfaces;
using Talritra.Application.Model;
using Talritra.Extensions;
using Talritra.Helpers;
using Most.Background.Modifications;
using Most.Common.Enums.States;
using Most.Common.Interfaces;
using Most.Common.Services.Presets;
using Most.Common.Services.StatesService;
using Most.Engine;
using Most.Engine.Factory.Model;
using Most.Engine.Model;
using Most.Engine.Services;
using RawModification = Most.Game.Model.Raw.Modification;
using Most.Modification.Factory.Model;
using Most.UI.Commands;
using Most.UI.Handlers.Modifications;
using ModificationsStateProcessor = Most.UI.Handlers.Modifications.StateProcessor;
using Most.UI.Helpers;
using Most.UI.Helpers.Infrastructure;
using RelayCommand = Most.UI.Helpers.Infrastructure.RelayCommand;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.Model;

namespace Most.UI.ViewModel.Presets
{
    public class PresetsViewModel : ViewModelBase, IPresetsViewModel
    {
        /// <summary>
        /// Every log message is wrapped with this format, giving "[Presets]:" followed by the text.
        /// </summary>
        private const string PresetsLogFormat = "[Presets]:{0}";
        /// <summary>
        /// Cap on the preset count, used when no presets provider is available.
        /// </summary>
        private const int DefaultMaxPresetsCount = 12;

        private string _savePresetTooltip;

        private ModificationGroupsModel _actualSelectedModsGrouped;
        private IModsPreset _appliedPreset;
        private List<RawModification> _actualModifications;
        /// <summary>
        /// Starts as an empty collection so that count checks work before LoadLocalPresets.
        /// LoadLocalPresets replaces it only when the provider returns presets.
        /// </summary>
        private ObservableCollection<IModsPreset> _localPresets = new ObservableCollection<IModsPreset>();
        
        private bool _isLoading;

        /// <summary>
        /// These are read from Context on every access, so they follow the active client. With no
        /// client, the modification properties are null.
        /// </summary>
        private Engine.Model.Client _client => Context.MainView.Clients.Model.Active;
        private Engine.Model.Modifications _activeClientModifications => _client?.Modifications;
        private Modification.Model.Modifications _activeInstalledModifications => _client?.Modifications.Actual;
        private ModificationsStateProcessor _stateProcessor => Context.MainView.Modifications.Handler.StateProcessor;
        /// <summary>
        /// Builds a fresh list of every preset's current name, including the name of a preset being
        /// edited. It is passed as a lambda to CheckNameErrors, so each check sees the names as
        /// they are at that moment.
        /// </summary>
        private List<string> _presetsNames
        {
            get
            {
                return LocalPresets.Select(pr => pr.Name).ToList();
            }
        }

        /// <summary>
        /// Services are resolved from the ServiceLocator on each access and may be null, which
        /// several callers check for.
        /// </summary>
        private IPresetsProvider _presetsProvider
        {
            get
            {
                return ServiceLocator.GetService<IPresetsProvider>();
            }
        }

        private ISettingsService _settingsService
        {
            get
            {
                return ServiceLocator.GetService<ISettingsService>();
            }
        }

        private IStatesService _statesService
        {
            get
            {
                return ServiceLocator.GetService<IStatesService>();
            }
        }

        /// <summary>
        /// Example: a provider reporting 20 gives 20, and with no provider the result is 12.
        /// </summary>
        private int maxPresetsCount
        {
            get
            {
                return _presetsProvider?.MaxPresetsCount ?? DefaultMaxPresetsCount;
            }
        }
        
        /// <summary>
        /// Raw copies of the modifications installed in the game. They are used only to decide
        /// whether a newly saved preset is already applied.
        /// </summary>
        private List<RawModification> _installedModifications { get; set; }

        public PresetsViewModel()
        {
            // Play status is subscribed to only when the states service exists; the language
            // subscription is made in every case.
            if(_statesService != null)
            {
                _statesService.StatusChanged += OnPlayStatusChanged;
            }
            Talritra.Application.Language.CurrentChanged += OnLanguageChanged;
        }

        private void OnStateChanged(object sender, States newState)
        {
            // Ends the loading phase started by ApplyPreset. IsLoading is cleared first because
            // CheckAppliedPreset returns early while it is set.
            if(newState == States.Installed || _stateProcessor.Model.IsErrorState())
            {
                IsLoading = false;
                CheckAppliedPreset();
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // With no active client there is nothing to show; UpdateActualModifications logs it.
            UpdateActualModifications(_activeClientModifications?.Selected);
        }

        protected override void OnFirstTimeViewLoaded()
        {
            base.OnFirstTimeViewLoaded();

            // Order matters here: presets are loaded before RestoreAppliedPreset, which looks up
            // the stored GUID in LocalPresets. An exception from any step skips the remaining
            // steps and is only logged.
            try
            {
                if (_stateProcessor != null)
                {
                    _stateProcessor.Model.StateChanged += OnStateChanged;
                }

                _activeClientModifications.SelectedChanged += OnSelectedChanged;
                _activeClientModifications.ContainerChanged += OnSelectedContainerChanged;
                LoadLocalPresets();
                RestoreAppliedPreset();

                UpdateActualModifications(_activeClientModifications.Selected);
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format(PresetsLogFormat, "Ошибка при восстановлении пресетов при загрузке ViewModel"), ex);
            }
        }

        private void OnSelectedChanged(object sender, Modification.Model.Modifications e)
        {
            // A new selection may no longer match the applied preset, so the lists are rebuilt and
            // the match is checked again.
            UpdateActualModifications(e);
            CheckAppliedPreset();
        }

        private void OnSelectedContainerChanged()
        {
            // Only rebuilds the lists; the applied preset is not checked again here.
            UpdateActualModifications(_activeClientModifications.Selected);
        }

        private void OnPlayStatusChanged(object sender, ClientPlayStatus e)
        {
            // IsPresetsAvailable is computed, so a change notification is raised for bindings to
            // read it again.
            NotifyOfPropertyChange(nameof(IsPresetsAvailable));
        }

        private void RestoreAppliedPreset()
        {
            // Если названий сборок нет или не определен клиент, то больше пытаться восстановить не надо
            if(_activeClientModifications?.Selected == null || _activeClientModifications.Selected.Count == 0)
            {
                return;
            }

            if(_settingsService == null)
            {
                return;
            }

            // Загружаем из настроек последний примененый пресет
            Guid appliedPresetGuid = _settingsService.CurrentSettings.AppliedPreset;

            // Guid.Empty is the value ResetAppliedPresetInSettings stores, meaning no preset is
            // applied.
            if(appliedPresetGuid == Guid.Empty)
            {
                return;
            }

            IModsPreset appliedPreset = LocalPresets.FirstOrDefault(preset => preset.Id == appliedPresetGuid);
            if(appliedPreset == null)
            {
                // A GUID with no matching preset is logged and left in settings.
                Logger.Log(string.Format(PresetsLogFormat, $"Пресет для восстановления из настроек не найден | Guid - {appliedPresetGuid}"));
                return;
            }

            // The setter also marks the preset as applied and writes its GUID back to settings.
            AppliedPreset = appliedPreset;
            Logger.Log(string.Format(PresetsLogFormat, $"Из настроек успешно восстановлен последний примененный пресет {AppliedPreset.Name} | Файл сборки - {Path.GetFileName(AppliedPreset.FilePath)}"));
        }

        private void UpdateActualModifications(Modification.Model.Modifications mods)
        {
            // With null mods, Select throws ArgumentNullException, which is caught and logged, and
            // the earlier lists stay. If only the installed conversion fails, the selected lists
            // have already been updated.
            try
            {
                // Отображаемые в окне настроек модификации (моды + реплейсы) на DTO
                ActualModifications = mods.Select(m => Modification.Factory.Model.Modification.Generate(m)).ToList();
                // The grouped view comes from SelectedModificationsHelper, not from the mods
                // argument.
                ActualSelectedModsGrouped = SelectedModificationsHelper.GetSelectedOnlyModifications();
                
                // Установленные в игре модификации на DTO
                _installedModifications = _activeInstalledModifications.Select(m => Modification.Factory.Model.Modification.Generate(m)).ToList();
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format(PresetsLogFormat, "Не удалось обновить данные о текущих модификациях"), ex);
            }
        }

        private void CheckAppliedPreset()
        {
            // While a preset is being applied, selection changes must not clear AppliedPreset.
            // OnStateChanged runs this check again once loading ends.
            if(IsLoading)
            {
                return;
            }

            // Compares the preset with the selected modifications, not the installed ones. A
            // mismatch clears the preset, which also resets the GUID in settings.
            if(AppliedPreset != null && !AppliedPreset.IsModificationsEquals(ActualModifications))
            {
                AppliedPreset = null;
            }
        }

        /// <summary>
        /// Сохранить текущие выбранные моды как собственную сборку.
        /// </summary>
        public ICommand SavePresetCommand
        {
            get
            {
                // Each read creates a new command. CanSavePreset is its enable check and also sets
                // SavePresetTooltip.
                return new RelayCommandAsync(SavePreset, CanSavePreset);
            }
        }

        /// <summary>
        /// Выбор своей сборки из списка и установка выбранных модов в игре.
        /// </summary>
        public ICommand ApplyPresetCommand
        {
            get
            {
                return new RelayCommand<ModsPreset>(ApplyPreset);
            }
        }

        /// <summary>
        /// Удалить сборку из настроек.
        /// </summary>
        public ICommand DeletePresetCommand
        {
            get
            {
                return new RelayCommand<ModsPreset>(DeletePreset);
            }
        }

        /// <summary>
        /// Поделиться собственной сборкой.
        /// </summary>
        public ICommand SharePresetCommand
        {
            get
            {
                return new RelayCommand<ModsPreset>(SharePreset);
            }
        }

        /// <summary>
        /// Загрузка файла со сборки.
        /// </summary>
        public ICommand ImportPresetCommand
        {
            get
            {
                return new RelayCommand(ImportPreset, CanImportPreset);
            }
        }
        
        /// <summary>
        /// Изменить название собственной сборки.
        /// </summary>
        public ICommand EditPresetCommand
        {
            get
            {
                return new RelayCommand<ModsPreset>(EditPreset);
            }
        }

        /// <summary>
        /// Просмотр состава сборки.
        /// </summary>
        public ICommand ShowPresetCompositionCommand
        {
            get
            {
                return new RelayCommand<ModsPreset>(ShowPresetComposition);
            }
        }

        public bool CanSavePreset()
        {
            // The tooltip is cleared on every check and set only when the cap or a duplicate is
            // the reason for refusing. An empty selection is refused with no tooltip.
            SavePresetTooltip = null;

            if(ActualModifications == null || ActualModifications.Count == 0)
            {
                return false;
            }

            if (LocalPresets != null && LocalPresets.Count > 0)
            {
                // Example: with a cap of 12 and 12 saved presets, the tooltip reports 12 and
                // saving is refused.
                if(LocalPresets.Count >= maxPresetsCount)
                {
                    SavePresetTooltip = Resources.Format("Most.Presets.SavePreset.MaxPresetsCount.Tooltip", maxPresetsCount);
                    return false;
                }

                // A preset with the same modifications already exists, and its name goes into the
                // tooltip.
                IModsPreset alreadyExistPreset = LocalPresets.FirstOrDefault(pr => pr.IsModificationsEquals(ActualModifications));
                if(alreadyExistPreset != null)
                {
                    SavePresetTooltip = Resources.Format("Most.Presets.SavePreset.AlreadyExist.Tooltip", alreadyExistPreset.Name);
                    return false;
                }
            }

            return true;
        }

        public bool CanImportPreset()
        {
            if(LocalPresets == null)
            {
                return true;
            }

            // Example: 11 presets under a cap of 12 allow an import, while 12 do not.
            if (LocalPresets.Count >= 0 && LocalPresets.Count < maxPresetsCount)
            {
                return true;
            }

            return false;
        }

        #region Свойства

        private async Task SavePreset()
        {
            await SaveActualSelectedModsAsNewPreset();
        }

        public string SavePresetTooltip
        {
            get
            {
                return _savePresetTooltip;
            }
            set
            {
                SetAndNotify(ref _savePresetTooltip, value);
            }
        }

        /// <summary>
        /// Выбранные модификации для своей сборки
        /// </summary>
        public ModificationGroupsModel ActualSelectedModsGrouped
        {
            get
            {
                return _actualSelectedModsGrouped;
            }
            set
            {
                SetAndNotify(ref _actualSelectedModsGrouped, value);
            }
        }

        /// <summary>
        /// Применённый на данный момент пресет
        /// </summary>
        public IModsPreset AppliedPreset
        {
            get
            {
                return _appliedPreset;
            }
            set
            {
                // The old value is captured first because SetAndNotify overwrites the field.
                var oldPreset = _appliedPreset;

                // Runs only on an actual change. The old preset loses its flag. The new one is
                // flagged and its GUID saved, or a null value resets the GUID in settings.
                if(SetAndNotify(ref _appliedPreset, value))
                {
                    if(oldPreset != null)
                    {
                        oldPreset.IsApplied = false;
                    }

                    if(_appliedPreset != null)
                    {
                        _appliedPreset.IsApplied = true;
                        StoreAppliedPresetToSettings(_appliedPreset);
                    }
                    else
                    {
                        ResetAppliedPresetInSettings();
                    }
                }
            }
        }

        /// <summary>
        /// Текущие выбранные модификации в интерфейсе
        /// </summary>
        public List<RawModification> ActualModifications
        {
            get
            {
                return _actualModifications;
            }
            set
            {
                SetAndNotify(ref _actualModifications, value);
            }
        }

        /// <summary>
        /// Список всех пресетов.
        /// </summary>
        public ObservableCollection<IModsPreset> LocalPresets
        {
            get
            {
                return _localPresets;
            }
            set
            {
                SetAndNotify(ref _localPresets, value);
            }
        }
        
        /// <summary>
        /// Признак в процессе загрузки презента.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                SetAndNotify(ref _isLoading, value);
            }
        }

        /// <summary>
        /// Признак доступности пресетов:
        /// - есть выбранный к запуску клиент
        /// - в данный момент параметры клиента настроены правильно
        /// </summary>
        public bool IsPresetsAvailable
        {
            get
            {
                if(_client == null || _client.IsEmpty)
                {
                    return false;
                }

                // Если что-то пошло не так, то при проблемах просто не будем учитывать этот параметр
                if(_statesService == null)
                {
                    return true;
                }

                return _statesService.PlayStatus == ClientPlayStatus.ReadyForPlay;
            }
        }

        #endregion Свойства

        #region Кнопки контролов пресетов
        
        /// <summary>
        /// Сохранить текущие выбранные моды как собственную сборку.
        /// </summary>
        public async Task SaveActualSelectedModsAsNewPreset()
        {
            // Спрашиваем у пользователя название и описание собственной сборки
            IEnterPresetInfoViewModel presetInfo = new EnterPresetInfoViewModel(_presetsNames);
            // Only Cancel aborts. Any other result, such as the OK sent by the dialog's apply
            // command, creates the preset.
            var result = await _dialogService.ShowControlAsEmbeddedDialogAsync(presetInfo, size: DialogSizePack.BigSquare, showTitlebar: true);

            if(result == MessageBoxResult.Cancel)
            {
                return;
            }

            // A new GUID identifies the preset in settings, and the grouped mods are taken as they
            // are now.
            var preset = new ModsPreset(ActualModifications)
            {
                Id = Guid.NewGuid(),
                Name = presetInfo.Name,
                Description = presetInfo.Description,
                GroupedMods = ActualSelectedModsGrouped
            };

            // If the selection is already installed, the new preset is marked as applied at once.
            if(preset.IsModificationsEquals(_installedModifications))
            {
                AppliedPreset = preset;
            }

            // Added before CheckPresetsNames so the new name is part of the checked list; the
            // preset is then written through the provider.
            LocalPresets.Add(preset);

            CheckPresetsNames(LocalPresets);
            SaveLocalPreset(preset);
        }

        /// <summary>
        /// Выбор своей сборки из списка и установка выбранных модов в игре.
        /// </summary>
        public async void ApplyPreset(ModsPreset preset)
        {
            // Applying the preset that is already applied does nothing.
            if(preset.IsApplied)
            {
                return;
            }

            try
            {
                // IsLoading is set before Selected changes, so CheckAppliedPreset, which selection
                // events trigger, leaves AppliedPreset alone. It is cleared by OnStateChanged or
                // by the catch below.
                IsLoading = true;
                _activeClientModifications.Selected = GetSelectedModsFromPreset(preset);

                // Every preset's flag is cleared, not just the previous AppliedPreset's, before
                // the setter flags this one.
                LocalPresets.ForEach(pr => pr.IsApplied = false);
                AppliedPreset = preset;

                Logger.Log(string.Format(PresetsLogFormat, $"Применяется пресет {preset.Name}"));
                Logger.Log(string.Format(PresetsLogFormat, "Запуск команды установки обновления модификаций"));
                // The result of the installation arrives later through StateChanged, which
                // OnStateChanged handles.
                ModificationsCommands.InstallModifications.Execute(null);
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format(PresetsLogFormat, $"Не удалось применить пресет {preset.Name}"), ex);
                IsLoading = false;
            }
        }

        private Modification.Model.Modifications GetSelectedModsFromPreset(ModsPreset preset)
        {
            // Builds a modifications model from the preset's raw list, then updates its files for
            // the active client before it becomes the selection.
            var selectedMods = Modification.Factory.Model.Modifications.Generate(preset.Modifications);

            Engine.Factory.Model.Modifications.Actual.UpdateModificationFiles(selectedMods, Context.MainView.Clients.Active, true);

            return selectedMods;
        }

        /// <summary>
        /// Удалить пресет из настроек.
        /// </summary>
        /// <param name="preset">Пресет</param>
        public async void DeletePreset(ModsPreset preset)
        {
            string messageTitle = Resources.Message("Most.Presets.DeletePreset.Dialog.Title");
            string messageText = Resources.Format("Most.Presets.DeletePreset.Dialog.Message", preset.Name);

            var result = await _dialogService.ShowEmbeddedMessageBoxAsync(
                messageText,
                messageTitle, 
                MessageBoxButton.YesNo, 
                MessageBoxImage.Question, 
                size: DialogSizePack.BigSquare);

            // Any result other than Yes keeps the preset.
            if(result != MessageBoxResult.Yes)
            {
                return;
            }

            // Clearing the applied preset first also resets its GUID in settings.
            if (AppliedPreset != null && AppliedPreset.Equals(preset))
            {
                AppliedPreset = null;
            }

            LocalPresets.Remove(preset);

            // Names are checked against the remaining list, then the preset file is removed
            // through the provider.
            CheckPresetsNames(LocalPresets);
            RemoveLocalPreset(preset);
        }

        /// <summary>
        /// Открыть окно для возможности отправить файл сборки в мессенджер.
        /// </summary>
        /// <param name="preset">Пресет</param>
        private async void SharePreset(ModsPreset preset)
        {
            _presetsProvider.SharePreset(preset);
        }

        /// <summary>
        /// Загрузка своей сборки из файла и добавление его в память клиента MOST.
        /// </summary>
        private async void ImportPreset()
        {
            var count = LocalPresets.Count;
            // The current count is passed to the provider, and maxCountExceeded comes back from it
            // to trigger the warning below.
            var importPresets = _presetsProvider.SelectPresetToLoad(count, out bool maxCountExceeded).ToList();

            if(importPresets.Count == 0)
            {
                return;
            }

            foreach(var preset in importPresets)
            {
                LocalPresets.Add(preset);
                // Each import is checked right after it is added, so its own name and the earlier
                // imports are in the name list.
                preset.CheckNameErrors(() => _presetsNames);
            }

            if(maxCountExceeded) 
            {
                // The message is formatted with the number of presets that were imported.
                var maxCountMessage = Resources.Format("Most.Presets.ImportPreset.MaxPresetsCount.Message", importPresets.Count);
                await _dialogService.ShowEmbeddedMessageBoxAsync(maxCountMessage, Resources.Message("Talritra.Error.ErrorWhileUpdateModifications.Title"), MessageBoxButton.OK, MessageBoxImage.Warning, size: DialogSizePack.BigSquare);
            }
        }

        /// <summary>
        /// Изменить название собственной сборки
        /// </summary>
        /// <param name="preset">Пресет</param>
        private async void EditPreset(ModsPreset preset)
        {
            // Спрашиваем у пользователя новое название и описание собственной сборки
            IEnterPresetInfoViewModel presetInfo = new EnterPresetInfoViewModel(_presetsNames, preset);
            var result = await _dialogService.ShowControlAsEmbeddedDialogAsync(presetInfo, size: DialogSizePack.BigSquare, showTitlebar: true);
            // As with saving, only Cancel discards the edit.
            if(result == MessageBoxResult.Cancel)
            {
                return;
            }
            
            Logger.Log(string.Format(PresetsLogFormat, "Сборка была обновлена:"));
            if(preset.Name != presetInfo.Name)
            {
                Logger.Log(string.Format(PresetsLogFormat, $"\nСтарое имя - {preset.Name}\nНовое имя - {presetInfo.Name}"));
            }

            if(preset.Description != presetInfo.Description)
            {
                Logger.Log(string.Format(PresetsLogFormat, $"\nСтарое примечание - {preset.Description ?? "*ПУСТО*"}\nНовое примечание - {presetInfo.Description ?? "*ПУСТО*"}"));
            }

            preset.Name = presetInfo.Name;
            preset.Description = presetInfo.Description;
            // Records the local time.
            preset.UpdatedAt = DateTime.Now;
            preset.CheckNameErrors(() => _presetsNames);
            // An imported preset stops being marked as imported once its name passes the check.
            if(preset.IsImported && !preset.HasNameError)
            {
                preset.IsImported = false;
            }

            // Writes to the preset's existing FilePath instead of saving it as a new preset.
            UpdateLocalPreset(preset);

            if(AppliedPreset != null && AppliedPreset.Equals(preset))
            {
                AppliedPreset = preset;
            }
        }

        /// <summary>
        /// Показать состав пресета.
        /// </summary>
        /// <param name="preset">Пресет</param>
        private async void ShowPresetComposition(ModsPreset preset)
        {
            IPresetCompositionViewModel presetComposition = new PresetCompositionViewModel(preset);
            await _dialogService.ShowControlAsEmbeddedDialogAsync(presetComposition, size: DialogSizePack.NoSquare, showTitlebar: true);
        }

        #endregion Кнопки контролов пресетов

        #region Функции работы с пресетами

        /// <summary>
        /// Загрузка всех своих сборок из памяти MOST.
        /// </summary>
        public void LoadLocalPresets()
        {
            var localPresets = _presetsProvider.LoadLocalPresets();

            // A null or empty result keeps the current collection.
            if(localPresets == null || localPresets.Count == 0)
            {
                return;
            }

            // Replaces the collection as a whole, raising one change notification, then flags name
            // errors.
            LocalPresets = new ObservableCollection<IModsPreset>(localPresets);
            
            CheckPresetsNames(LocalPresets);
        }

        /// <summary>
        /// Сохранить собственную сборку в памяти MOST.
        /// </summary>
        /// <param name="preset">Пресет</param>
        public void SaveLocalPreset(ModsPreset preset)
        {
            _presetsProvider.SavePreset(preset);
        }

        /// <summary>
        /// Обновить собственную сборку в памяти MOST.
        /// </summary>
        /// <param name="preset">Пресет</param>
        public void UpdateLocalPreset(ModsPreset preset)
        {
            _presetsProvider.SavePresetToPath(preset, preset.FilePath);
        }

        /// <summary>
        /// Удалить собственную сборку из памяти MOST.
        /// </summary>
        /// <param name="preset">Пресет</param>
        private void RemoveLocalPreset(ModsPreset preset)
        {
            _presetsProvider.RemovePresetFile(preset);
        }

        private void StoreAppliedPresetToSettings(IModsPreset preset)
        {
            try
            {
                // Failures are logged and not rethrown, so the AppliedPreset setter does not fail
                // on settings errors, including a missing settings service.
                StoreAppliedPresetGuidToSettings(preset.Id);
                Logger.Log(string.Format(PresetsLogFormat, $"Пресет {preset.Name} успешно сохранен в настройки"));
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format(PresetsLogFormat, $"Не удалось сохранить пресет {preset.Name} в настройки"), ex);
            }
        }

        private void ResetAppliedPresetInSettings()
        {
            try
            {
                StoreAppliedPresetGuidToSettings(Guid.Empty);
                Logger.Log(string.Format(PresetsLogFormat, $"Пресет в настройках был успешно сброшен"));
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format(PresetsLogFormat, $"Не удалось сбросить пресет в настройках"), ex);
            }
        }

        private void StoreAppliedPresetGuidToSettings(Guid guid)
        {
            // Edits a copy returned by Clone and passes it to SaveSettings together with the
            // active client.
            Engine.Model.Settings settings = _settingsService.CurrentSettings.Clone();
            settings.AppliedPreset = guid;

            _settingsService.SaveSettings(settings, _client);
        }
        
        #endregion Функции работы с пресетами

        #region Events

        private void OnLanguageChanged(object sender, Talritra.Application.Model.Language e)
        {
            // There is nothing to refresh when no grouped modifications are shown.
            if(ActualSelectedModsGrouped == null || ActualSelectedModsGrouped.Count == 0)
            {
                return;
            }

            ActualSelectedModsGrouped.ForEach(item => item.Update());
        }

        private void CheckPresetsNames(IEnumerable<IModsPreset> presets)
        {
            // The lambda fetches a fresh name list for each preset.
            presets.ForEach(preset => preset.CheckNameErrors(() => _presetsNames));
        }

        #endregion Events
    }
}
