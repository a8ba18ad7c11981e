/*
 * Wraps IReportService.CreateFullReportAsync so that only one report runs at a time; a second call
 * during a run returns false at once. The active CancellationTokenSource marks a run in progress
 * and is what CancelReportGeneration and Dispose cancel. Each progress report is copied into the
 * shared ReportStateService and passed on to the caller's reporter, and the tray hears when a run
 * starts and how it ended.
 */
using Most.Common.Services.TrayService;
using System;
using System.Threading;
using System.Threading.Tasks;
using Talritra;

namespace Most.Common.Services.ReportServices
{
	/// <summary>
	/// Runs one report at a time, keeps ReportStateService up to date and tells the tray how the
	/// run ended.
	/// </summary>
	public class ReportRunnerService : IReportRunnerService
	{
		private readonly IReportService _reportService;
		private readonly ITrayService _trayService;
		private readonly object _lock = new object();
		private CancellationTokenSource _cancellation;

		public ReportRunnerService(IReportService reportService, ITrayService trayService)
		{
			_reportService = reportService ?? throw new ArgumentNullException(nameof(reportService));
			_trayService = trayService;
		}

		public async Task<bool> RunReportGenerationAsync(IProgress<ReportProgressInfo> progress = null)
		{
			CancellationTokenSource cancellation;
			lock (_lock)
			{
				if (_cancellation != null)
				{
					Logger.Log("Создание отчета уже выполняется");
					return false;
				}
				// Assigned under the same lock as the check, so two callers can't both start a
				// run.
				cancellation = _cancellation = new CancellationTokenSource();
			}

			var state = ReportStateService.Instance;
			state.IsReportGenerating = true;
			state.ReportProgress = 0;
			state.ReportStatus = "Подготовка отчета...";
			_trayService?.NotifyReportGenerationStarted();

			// Progress<T> posts reports to the synchronization context current at this line, so
			// state updates run there when one exists.
			var stateProgress = new Progress<ReportProgressInfo>(info =>
			{
				state.ReportProgress = info.Percentage;
				state.ReportStatus = info.Status;
				progress?.Report(info);
			});

			try
			{
				var success = await _reportService.CreateFullReportAsync(progress: stateProgress, cancellationToken: cancellation.Token);
				state.ReportStatus = success ? "Отчет создан" : "Не удалось создать отчет";
				_trayService?.NotifyReportGenerationCompleted(success);
				return success;
			}
			catch (OperationCanceledException)
			{
				Logger.Log("Создание отчета отменено");
				state.ReportStatus = "Создание отчета отменено";
				_trayService?.NotifyReportGenerationCompleted(false, true);
				return false;
			}
			catch (Exception ex)
			{
				Logger.Log("Ошибка при создании отчета", ex);
				state.ReportStatus = "Ошибка: " + ex.Message;
				_trayService?.NotifyReportGenerationCompleted(false);
				return false;
			}
			finally
			{
				// Cleared before disposal, so a cancel arriving now finds null rather than a
				// disposed source.
				lock (_lock)
				{
					_cancellation = null;
				}
				cancellation.Dispose();
				// Reset on every path, including cancellation and errors.
				state.IsReportGenerating = false;
			}
		}

		public void CancelReportGeneration()
		{
			lock (_lock)
			{
				_cancellation?.Cancel();
			}
		}

		public void Dispose()
		{
			CancelReportGeneration();
		}
	}
}
