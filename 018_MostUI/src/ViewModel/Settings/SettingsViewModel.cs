/*
 * Binds the settings window to a settings service, writing each change back as a whole new
 * settings object. Getters read the service's current settings. Setters skip equal values, clone
 * the current settings, change one field and save the clone together with the active client; two
 * setters also push the value to the autostart or decoration service. When the service raises
 * SettingsChanged, the view model refreshes and copies the new settings onto the active client. On
 * load, a missing or empty client switches off the two modification-related options.
 */
using Microsoft.Xaml.Behaviors.Core;
using Talritra;
using Talritra.Interfaces;
using Most.Common.Services.AutostartService;
using Most.Engine.Model;
using Most.Engine.Services;
using Most.UI.Helpers;
using Most.UI.Helpers.Holiday;
using Most.UI.Helpers.Infrastructure.MVVM;
using System.Windows.Input;

namespace Most.UI.ViewModel.Settings
{
    /// <summary>
    /// ViewModel для окна настроек
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private readonly ISettingsService _settingsService;
        private readonly IStartupService _startupService;
        private readonly IDecorationService _decorationService;

        /// <summary>
        /// Конструктор ViewModel
        /// </summary>
        /// <param name="settingsService">Сервис настроек</param>
        /// <param name="startupService">Сервис автозапуска</param>
        /// <param name="decorationService">Сервис декораций</param>
        public SettingsViewModel(
            ISettingsService settingsService,
            IStartupService startupService,
            IDecorationService decorationService)
        {
            _settingsService = settingsService;
            _startupService = startupService;
            _decorationService = decorationService;

            // Both this event and the holiday activation event lead to Refresh.
            _settingsService.SettingsChanged += OnSettingsChanged;
            HolidayHelper.OnHolidayActivated += (e, args) => Refresh();
        }

        /// <summary>
        /// Команда загрузки
        /// </summary>
        public ICommand OnLoadedCommand
        {
            get
            {
                // A new command object is created on every read of the property.
                return new ActionCommand(OnLoaded);
            }
        }

        /// <summary>
        /// Обработчик события загрузки
        /// </summary>
        private void OnLoaded()
        {
            Refresh();
            
            // The two options are switched off through their setters, which save only if the
            // stored value is true, so a client without installs ends up with both stored as
            // false.
            if (Client == null || Client.IsEmpty)
            {
                DeleteModConfigurationFilesOnInstall = false;
                AutoUpdateMods = false;
            }
        }

        public bool IsDeleteModConfigurationVisible
        {
            get { return false; }
        }

        /// <summary>
        /// When set and its Active client is not null, this list takes precedence over the main
        /// window's client list.
        /// </summary>
        public Clients Clients { get; set; }

        public Client Client
        {
            get
            {
                // The fallback applies both when Clients is null and when its Active is null;
                // Context.MainView must be set here, since it is dereferenced without a null
                // check.
                return Clients?.Active ?? Context.MainView.Clients.Model.Active;
            }
        }

        public bool EnableStartup
        {
            get
            {
                return _settingsService.CurrentSettings.EnableStartup;
            }

            set
            {
                // Skipping equal values avoids a save and an autostart call when the same value is
                // written back.
                if (_settingsService.CurrentSettings.EnableStartup != value)
                {
                    // The clone is changed and saved instead of the current object, so the current
                    // object itself is not edited here.
                    var settings = _settingsService.CurrentSettings.Clone();
                    settings.EnableStartup = value;
                    
                    _settingsService.SaveSettings(settings, Client);
                    // Runs after the save, so the stored flag is written before autostart is
                    // switched.
                    _startupService.SetStartupEnabled(value);
                }
            }
        }

        public bool DeleteModConfigurationFilesOnInstall
        {
            get
            {
                return _settingsService.CurrentSettings.DeleteModConfigurationFilesOnInstall;
            }

            set
            {
                if (_settingsService.CurrentSettings.DeleteModConfigurationFilesOnInstall != value)
                {
                    var settings = _settingsService.CurrentSettings.Clone();
                    settings.DeleteModConfigurationFilesOnInstall = value;
                    
                    _settingsService.SaveSettings(settings, Client);
                }
            }
        }

        public bool AutoUpdateMods
        {
            get
            {
                return _settingsService.CurrentSettings.AutoUpdateMods;
            }

            set
            {
                if (_settingsService.CurrentSettings.AutoUpdateMods != value)
                {
                    var settings = _settingsService.CurrentSettings.Clone();
                    settings.AutoUpdateMods = value;
                    
                    _settingsService.SaveSettings(settings, Client);
                }
            }
        }

        public int AutoUpdateInterval
        {
            get
            {
                return _settingsService.CurrentSettings.AutoUpdateInterval;
            }

            set
            {
                if (_settingsService.CurrentSettings.AutoUpdateInterval != value)
                {
                    var settings = _settingsService.CurrentSettings.Clone();
                    settings.AutoUpdateInterval = value;
                    
                    _settingsService.SaveSettings(settings, Client);
                }
            }
        }

        public bool MinimizeToTrayInsteadClosing
        {
            get
            {
                return _settingsService.CurrentSettings.MinimizeToTrayInsteadClosing;
            }

            set
            {
                if (_settingsService.CurrentSettings.MinimizeToTrayInsteadClosing != value)
                {
                    var settings = _settingsService.CurrentSettings.Clone();
                    settings.MinimizeToTrayInsteadClosing = value;
                    
                    _settingsService.SaveSettings(settings, Client);
                }
            }
        }

        public bool ShowHolidayDecorations
        {
            get
            {
                return _settingsService.CurrentSettings.ShowHolidayDecorations;
            }
            set
            {
                if (_settingsService.CurrentSettings.ShowHolidayDecorations != value)
                {
                    var settings = _settingsService.CurrentSettings.Clone();
                    settings.ShowHolidayDecorations = value;

                    _settingsService.SaveSettings(settings, Client);
                    // Decorations are switched on or off right after the new value is saved.
                    _decorationService.SetDecorationsState(value);
                }
            }
        }

        /// <summary>
        /// Read from the holiday helper rather than from settings, unlike ShowHolidayDecorations.
        /// </summary>
        public bool IsHolidayNow
        {
            get { return HolidayHelper.IsHolidayNow; }
        }

        /// <summary>
        /// Обработчик события изменения настроек
        /// </summary>
        private void OnSettingsChanged(object sender, Most.Engine.Model.Settings newSettings)
        {
            Refresh();

            // Client may resolve through the main window's list, so the copy goes to whichever
            // client is active when the event fires.
            if (Client != null)
            {
                // A clone is stored so the client does not share the settings object passed with
                // the event.
                Client.Settings = newSettings.Clone();
            }
        }
    }
}
