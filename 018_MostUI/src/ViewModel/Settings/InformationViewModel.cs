/*
 * Backs the settings information page: program key, version and paths, the data folder's content
 * name, the video cache size with a clear command, and report generation. Report state lives in
 * the shared ReportStateService singleton. This view model's report properties read and write that
 * singleton, and the singleton's PropertyChanged is forwarded under the same names, so a run
 * started elsewhere shows here too. GenerateReportAsync drives a run through the located
 * IReportRunnerService, feeding progress into both the shared state and the Common block. Dispose
 * detaches from the singleton's event, which otherwise keeps this object referenced.
 */
using Talritra.Extensions;
using TalritraGroup = Talritra.Storage.ProgramData.TalritraGroup;
using Most.Common.Services.ReportServices;
using Most.Common.Services.TrayService;
using Most.Configuration.Storage.Raw;
using Most.UI.Helpers.Classes;
using Most.Web;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Most.UI.Commands;

namespace Most.UI.ViewModel.Settings
{
    /// <summary>
    /// Content is recomputed on every read. It loads Host with a fresh WebClient, removes the
    /// ContentUrlEnding suffix from Host.Cache.Url, and returns the last segment; for example, a
    /// trimmed value of a/b/pack gives pack.
    /// </summary>
    public class InformationDataViewModel
    {
        private const string ContentUrlEnding = "/.Cache";

        public string Path => Talritra.Most.Data.Path;

        public string Content
        {
            get
            {
                // The WebClient is disposed as soon as Host.Load returns, so it serves that one
                // call only.
                using (var client = new WebClient())
                {
                    Host.Load(client);
                }

                return System.IO.Path.GetFileName(Host.Cache.Url.TrimEnd(ContentUrlEnding));
            }
        }
    }

    public class InformationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Progress block bound by the view. Both setters notify on every assignment, even when the
        /// value is unchanged, so each progress report refreshes the view.
        /// </summary>
        public class CommonInfo : INotifyPropertyChanged
        {
            private double _percentageProgress;
            private string _progressAsString;

            public double PercentageProgress
            {
                get => _percentageProgress;
                set
                {
                    _percentageProgress = value;
                    OnPropertyChanged(nameof(PercentageProgress));
                }
            }
            public string ProgressAsString
            {
                get => _progressAsString;
                set
                {
                    _progressAsString = value;
                    OnPropertyChanged(nameof(ProgressAsString));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private CommonInfo _common = new CommonInfo();
        
        public CommonInfo Common
        {
            get => _common;
            set
            {
                _common = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Key
        /// <summary>
        /// Upper-cased text of the data Id, read afresh on each access.
        /// </summary>
        public string Key => Talritra.Most.Data.Id.ToString().ToUpper();
        #endregion Key

        #region Version
        public string Version => Talritra.Most.Version;
        #endregion Version

        #region Path
        public string Path => Talritra.Most.Path;
        #endregion Path

        #region Data
        public InformationDataViewModel Data { get; protected set; } = new InformationDataViewModel();
        #endregion Data

        #region Clients
        public Most.Engine.Model.Clients Clients { get; set; }
        #endregion Clients

        #region Client
        public Most.Engine.Model.Client Client => Clients?.Active;
        #endregion Client

        #region VideoCacheSize
        private string _videoCacheSizeUnit;

        /// <summary>
        /// Each read checks the cache's byte count. If that flips the "anything to clear" state,
        /// the flag is updated and CommandManager is asked to re-query, so ClearCacheCommand's
        /// CanExecute follows. It then picks a display unit, publishes the unit's name through
        /// VideoCacheSizeUnit, and returns the converted number in G4 format padded with one space
        /// on each side; for example, 1234.56 is shown as " 1235 ".
        /// </summary>
        public string VideoCacheSize
        {
            get
            {
                // A byte count, as the conversion from SizeUnit.B below shows.
                var b = Most.Configuration.Storage.Raw.Storage.Cache.Videos.Size;
                var clearVideoCacheEnabled = b > 0;
                if (clearVideoCacheEnabled != _clearVideoCacheEnabled)
                {
                    _clearVideoCacheEnabled = clearVideoCacheEnabled;
                    CommandManager.InvalidateRequerySuggested();
                }

                var sizeUnit = SizeUnit.GetBestSizeUnit(b);
                VideoCacheSizeUnit = sizeUnit.Name;

                return $@" {UI.Helpers.Classes.SizeUnit.Convert(
                    b: b,
                    from: UI.Helpers.Classes.SizeUnit.B,
                    to: sizeUnit):G4} ";
            }
        }

        #region VideoCacheSizeUnit
        public string VideoCacheSizeUnit
        {
            get => _videoCacheSizeUnit;
            private set
            {
                _videoCacheSizeUnit = value;
                OnPropertyChanged(nameof(VideoCacheSizeUnit));

            }
        }
        #endregion VideoCacheSizeUnit

        private ICommand _clearVideoCacheCommand;
        /// <summary>
        /// Created once and cached. CanExecute reads _clearVideoCacheEnabled, which only the
        /// VideoCacheSize getter updates, so it reflects the size seen at the last read. After
        /// purging, the command announces VideoCacheSize so the binding re-reads it, which
        /// refreshes the flag and the unit.
        /// </summary>
        public ICommand ClearCacheCommand
        {
            get
            {
                return _clearVideoCacheCommand ?? (_clearVideoCacheCommand = new Talritra.Application.Command.RelayCommand(
                    param =>
                    {
                        Most.Configuration.Storage.Raw.Storage.Cache.Videos.Purge();
                        InvalidateVideoCacheInfo();
                    },
                    _ => _clearVideoCacheEnabled));
            }
        }

        /// <summary>
        /// Starts true so the clear command is usable before VideoCacheSize has been read for the
        /// first time.
        /// </summary>
        private Boolean _clearVideoCacheEnabled = true;
        #endregion VideoCacheSize

        /// <summary>
        /// Raising the change makes bindings call the VideoCacheSize getter again, and that getter
        /// is where the size, unit and command state are actually refreshed.
        /// </summary>
        public void InvalidateVideoCacheInfo()
        {
            OnPropertyChanged(nameof(VideoCacheSize));
        }

        /// <summary>
        /// These three properties pass straight through to the singleton and don't notify
        /// themselves; their change events arrive through OnReportStateChanged.
        /// </summary>
        public bool IsReportGenerating
        {
            get => ReportStateService.Instance.IsReportGenerating;
            set => ReportStateService.Instance.IsReportGenerating = value;
        }

        public string ReportStatus
        {
            get => ReportStateService.Instance.ReportStatus;
            set => ReportStateService.Instance.ReportStatus = value;
        }

        public double ReportProgress
        {
            get => ReportStateService.Instance.ReportProgress;
            set => ReportStateService.Instance.ReportProgress = value;
        }

        private ICommand _generateReportCommand;
        private ITrayService _trayService;
        private bool _isWaitingForProgress;

        /// <summary>
        /// Cached after the first read. It can run only while no report is generating, so the
        /// Cancel command and this one are never enabled at the same time by their own predicates.
        /// </summary>
        public ICommand GenerateReportCommand
        {
            get
            {
                return _generateReportCommand ?? (_generateReportCommand = new Talritra.Application.Command.RelayCommand(
                    async param =>
                    {
                        await GenerateReportAsync();
                    },
                    _ => !IsReportGenerating));
            }
        }

        private ICommand _cancelReportCommand;
        public ICommand CancelReportCommand
        {
            get
            {
                return _cancelReportCommand ?? (_cancelReportCommand = new Talritra.Application.Command.RelayCommand(
                    param =>
                    {
                        CancelReport();
                    },
                    _ => IsReportGenerating));
            }
        }

        private ICommand _openReportsFolderCommand;
        public ICommand OpenReportsFolderCommand
        {
            get
            {
                return _openReportsFolderCommand ?? (_openReportsFolderCommand = new Talritra.Application.Command.RelayCommand(
                    param =>
                    {
                        OpenReportsFolder();
                    },
                    _ => true));
            }
        }

        /// <summary>
        /// Kept on this instance, not in the shared state. It is true while the view is waiting for
        /// the next progress report.
        /// </summary>
        public bool IsWaitingForProgress
        {
            get => _isWaitingForProgress;
            set
            {
                _isWaitingForProgress = value;
                OnPropertyChanged();
            }
        }

        private readonly IReportRunnerService _reportRunnerService;

        /// <summary>
        /// The runner service is resolved once, here, and reused for every run and cancel.
        /// </summary>
        public InformationViewModel()
        {
            // Подписываемся на изменения в ReportStateService
            ReportStateService.Instance.PropertyChanged += OnReportStateChanged;

            _reportRunnerService = Talritra.ServiceLocator.GetService<IReportRunnerService>();
        }

        public void Dispose()
        {
            // Отписываемся от событий при удалении ViewModel
            ReportStateService.Instance.PropertyChanged -= OnReportStateChanged;
        }

        /// <summary>
        /// Shared state is reset before the run starts, so the Generate command's CanExecute turns
        /// false at once. The tray service is resolved on each run.
        /// </summary>
        private async Task GenerateReportAsync()
        {
            IsReportGenerating = true;
            IsWaitingForProgress = true;
            ReportStatus = "Подготовка отчета...";
            ReportProgress = 0;
            Common.PercentageProgress = 0;

            _trayService = Talritra.ServiceLocator.GetService<ITrayService>();

            // Progress<T> posts each report to the synchronisation context captured when it was
            // created, which is the context this method starts on. Each report clears the waiting
            // flag, copies percentage and status into the shared state and Common, and schedules a
            // two-second check that turns waiting back on if the run is still going.
            var progress = new Progress<ReportProgressInfo>(info =>
            {
                IsWaitingForProgress = false;

                ReportProgress = info.Percentage;
                
                Common.PercentageProgress = info.Percentage;
                ReportStatus = info.Status;
                // F0 rounds the percentage to whole numbers: 42.6 with status Collecting gives
                // "43% - Collecting".
                Common.ProgressAsString = String.Format("{0:F0}% - {1}", info.Percentage, info.Status);

                Task.Delay(2000).ContinueWith(
                    _ =>
                    {
                        if (IsReportGenerating)
                        {
                            IsWaitingForProgress = true;
                        }
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
            });


            // The catch writes an error status, zeroes progress, logs, and tells the tray service
            // about a failed run on the dispatcher thread. The finally clears both flags on
            // success and failure alike. A successful run sends no tray notification from here.
            try
            {
                await _reportRunnerService.RunReportGenerationAsync(progress);
            }
            catch (Exception ex)
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    ReportStatus = $"Ошибка: {ex.Message}";
                    ReportProgress = 0;
                    Common.PercentageProgress = 0;
                    Common.ProgressAsString = "";
                    
                    Talritra.Logger.Log($"Ошибка создания отчета: {ex.Message}");
                    _trayService?.NotifyReportGenerationCompleted(false, false);
                });
            }
            finally
            {
                IsReportGenerating = false;
                IsWaitingForProgress = false;
            }
        }

        /// <summary>
        /// Only forwards the request; how and when the running generation stops is up to the runner
        /// service.
        /// </summary>
        private void CancelReport()
        {
            _reportRunnerService.CancelReportGeneration();
        }

        /// <summary>
        /// Property names are passed through unchanged, so they refresh bindings only where they
        /// match this class's own property names.
        /// </summary>
        private void OnReportStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Перенаправляем изменения из ReportStateService в ViewModel
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// An empty path is reported with a message box and nothing else happens. Otherwise the
        /// path is made absolute, created if missing, and opened in Explorer. Any exception along
        /// the way is logged and shown rather than thrown.
        /// </summary>
        private void OpenReportsFolder()
        {
            try
            {
                var reportsDir = GetReportsDirectory();
                Talritra.Logger.Log($"Попытка открытия папки отчетов: '{reportsDir}'");

                if (String.IsNullOrEmpty(reportsDir))
                {
                    Talritra.Logger.Log("Путь к папке отчетов пуст или null.");
                    MessageBox.Show("Не удалось определить путь к папке с отчетами.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var normalizedPath = System.IO.Path.GetFullPath(reportsDir);
                Talritra.Logger.Log($"Нормализованный путь к папке отчетов: '{normalizedPath}'");

                if (!Directory.Exists(normalizedPath))
                {
                    Talritra.Logger.Log($"Папка отчетов не существует, создаем: {normalizedPath}");
                    Directory.CreateDirectory(normalizedPath);
                }
                else
                {
                    Talritra.Logger.Log($"Папка отчетов уже существует: {normalizedPath}");
                }

                // The path is wrapped in quotes so that a folder with spaces reaches Explorer as
                // one argument.
                Process.Start("explorer.exe", $"\"{normalizedPath}\"");
                Talritra.Logger.Log($"Папка с отчетами открыта: {normalizedPath}");
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log($"Ошибка при открытии папки с отчетами: {ex.Message}");
                MessageBox.Show($"Не удалось открыть папку с отчетами: {ex.Message}", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The folder the report service writes to.
        /// </summary>
        private string GetReportsDirectory() => global::Most.Common.Services.ReportServices.ReportService.DefaultReportsDirectory;
    }
}
