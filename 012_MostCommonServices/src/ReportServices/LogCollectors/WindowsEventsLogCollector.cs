/*
 * Gathers recent warnings and errors from the System and Application event logs into one
 * plain-text table for a report. CollectAsync runs the synchronous CollectWindowsEvents on the
 * thread pool and wraps its text in a LogCollectionResult named by FileName. Every failure except
 * cancellation becomes readable text in the result rather than an exception, and cancellation
 * yields null. Each log is read in its own try block, so a missing, empty, forbidden or failing
 * log only adds a note and the next log is still scanned.
 */
using Talritra;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices.LogCollectors
{
	public class WindowsEventsLogCollector : ILogCollector
	{
		public string FileName => "WindowsEvents.log";
		public string Description => "Системные события Windows";

		/// <summary>
		/// Returns null on cancellation, whether it is seen before the work starts, inside the
		/// worker, or just before a result is built.
		/// </summary>
		public async Task<LogCollectionResult> CollectAsync(CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			try
			{
				// Exceptions thrown inside the worker come out here through await and reach the
				// catch blocks below.
				var eventsContent = await Task.Run(() => CollectWindowsEvents(cancellationToken));
				if (!string.IsNullOrEmpty(eventsContent))
				{
					Logger.Log($"Информация о системных событиях собрана: ~{eventsContent.Length} символов");
					cancellationToken.ThrowIfCancellationRequested();
					return LogCollectionResult.FromContent(eventsContent, FileName);
				}
				else
				{
					// The worker returns null when cancelled mid-scan; the check below then
					// throws, so the outer catch returns null instead of this placeholder.
					Logger.Log("Информация о системных событиях пуста или не собрана");
					cancellationToken.ThrowIfCancellationRequested();
					return LogCollectionResult.FromContent("=== Системные события Windows ===\nИнформация отсутствует или недоступна.\n", FileName);
				}
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			catch (Exception ex)
			{
				// Any other failure is logged and returned as text, so the report still gets this
				// file.
				Logger.Log($"Ошибка при сборе информации о системных событиях: {ex.Message}");
				return LogCollectionResult.FromContent($"=== Системные события Windows ===\nОшибка при сборе информации: {ex.Message}\n", FileName);
			}
		}

		/// <summary>
		/// Cancellation seen inside a log's try block returns null; a check outside it throws,
		/// which CollectAsync also turns into null.
		/// </summary>
		private string CollectWindowsEvents(CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			var sb = new StringBuilder();
			sb.AppendLine("=== Системные события Windows (предупреждения и ошибки) ===");
			sb.AppendLine($"Собрано: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
			sb.AppendLine();

			var logNamesToScan = new List<string> { "System", "Application" };
			cancellationToken.ThrowIfCancellationRequested();

			List<EventLogEntryType> entryTypesToCollect = new List<EventLogEntryType>
			{
				EventLogEntryType.Warning,
				EventLogEntryType.Error
			};
			int maxEventsPerLog = 100;

			bool foundAnyEvents = false;
			cancellationToken.ThrowIfCancellationRequested();

			foreach (var logName in logNamesToScan)
			{
				cancellationToken.ThrowIfCancellationRequested();
				try
				{
					cancellationToken.ThrowIfCancellationRequested();

					if (!EventLog.Exists(logName))
					{
						sb.AppendLine($"--- Журнал '{logName}' не существует на этой системе ---");
						sb.AppendLine();
						continue;
					}

					cancellationToken.ThrowIfCancellationRequested();
					using (var eventLog = new EventLog(logName))
					{
						var entries = eventLog.Entries;
						if (entries.Count == 0)
						{
							sb.AppendLine($"--- Журнал '{logName}' пуст ---");
							sb.AppendLine();
							continue;
						}

						// Enumerates every entry in the log, keeps warnings and errors, then takes
						// the 100 with the latest TimeGenerated.
						var filteredEntries = entries.Cast<EventLogEntry>()
							.Where(entry => entryTypesToCollect.Contains(entry.EntryType))
							.OrderByDescending(entry => entry.TimeGenerated)
							.Take(maxEventsPerLog)
							.ToList();

						cancellationToken.ThrowIfCancellationRequested();

						if (filteredEntries.Any())
						{
							foundAnyEvents = true;
							sb.AppendLine($"--- Журнал '{logName}' (последние {filteredEntries.Count} предупреждений/ошибок) ---");
							const string hTime = "Время";
							const string hType = "Тип";
							const string hSource = "Источник";
							const string hId = "ID";
							const string hMsg = "Сообщение";
							int timeWidth = hTime.Length;
							// The type column is 7 wide because "Warning" is longer than the
							// header and "Error"; source is 20 and ID is 10, since those minimums
							// exceed the header lengths.
							int typeWidth = Math.Max(hType.Length, entryTypesToCollect.Max(t => t.ToString().Length));
							int sourceWidth = Math.Max(hSource.Length, 20);
							int idWidth = Math.Max(hId.Length, 10);
							int maxMsgLineLength = 5000;

							cancellationToken.ThrowIfCancellationRequested();
							sb.AppendLine($"{hTime.PadRight(timeWidth)} | {hType.PadRight(typeWidth)} | {hSource.PadRight(sourceWidth)} | {hId.PadRight(idWidth)} | {hMsg}");
							// The message underline is capped at 80 dashes, although a message may
							// run to 5000 characters.
							sb.AppendLine($"{new string('-', timeWidth)}-+-{new string('-', typeWidth)}-+-{new string('-', sourceWidth)}-+-{new string('-', idWidth)}-+-{new string('-', Math.Min(maxMsgLineLength, 80))}");

							cancellationToken.ThrowIfCancellationRequested();

							foreach (var entry in filteredEntries)
							{
								cancellationToken.ThrowIfCancellationRequested();
								string time = entry.TimeGenerated.ToString("yyyy-MM-dd HH:mm:ss");
								string type = entry.EntryType.ToString();
								cancellationToken.ThrowIfCancellationRequested();
								// A source longer than 20 characters keeps its first 17 plus
								// "...", so a 25-character source becomes exactly 20.
								string source = entry.Source.Length > sourceWidth ? entry.Source.Substring(0, sourceWidth - 3) + "..." : entry.Source;
								string eventId = entry.InstanceId.ToString();
								string message = entry.Message ?? "N/A";
								// CRLF is replaced first so it becomes one space, not two, and
								// each event stays on one table row.
								message = message.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
								// A message over 5000 characters becomes its first 4997 plus
								// "...", 5000 in total.
								if (message.Length > maxMsgLineLength)
								{
									message = message.Substring(0, maxMsgLineLength - 3) + "...";
								}

								cancellationToken.ThrowIfCancellationRequested();
								sb.AppendLine($"{time.PadRight(timeWidth)} | {type.PadRight(typeWidth)} | {source.PadRight(sourceWidth)} | {eventId.PadRight(idWidth)} | {message}");
							}
							cancellationToken.ThrowIfCancellationRequested();
							sb.AppendLine();
						}
						else
						{
							cancellationToken.ThrowIfCancellationRequested();
							sb.AppendLine($"--- Журнал '{logName}' ---");
							sb.AppendLine("  Нет недавних предупреждений или ошибок.");
							sb.AppendLine();
						}
					}
				}
				catch (OperationCanceledException)
				{
					return null;
				}
				catch (System.Security.SecurityException)
				{
					// Without permission to read the log, the text notes it and the loop goes on
					// to the next log.
					sb.AppendLine($"--- Журнал '{logName}' ---");
					sb.AppendLine("  Доступ запрещен (недостаточно прав для чтения журнала событий).");
					sb.AppendLine();

				}
				catch (Exception ex)
				{
					sb.AppendLine($"--- Журнал '{logName}' ---");
					sb.AppendLine($"  Ошибка при чтении журнала: {ex.Message}");
					sb.AppendLine();
				}
			}

			// This is set only when some log had a matching entry, so missing, empty, failing or
			// quiet logs all lead to this summary line.
			if (!foundAnyEvents)
			{
				sb.AppendLine("Общее: Недавние системные предупреждения или ошибки не найдены.");
			}

			return sb.ToString();
		}
	}
}
