/*
 * Gathers a plain-text hardware snapshot (processor, memory modules, temperatures and fans, and
 * CPU and disk counters) for a diagnostic report. CollectAsync runs the blocking
 * CollectSensorsInfo on a thread-pool thread. CollectSensorsInfo writes a header and then calls
 * four section helpers in fixed order, all appending to one shared StringBuilder. Each helper
 * catches its own failures and writes them as text, so one missing source does not stop the next.
 * Cancellation is checked throughout and is finally turned into a null result by CollectAsync,
 * while other failures still produce a file holding the error text.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices.LogCollectors
{
    // Сборщик информации о сенсорах системы
    public class SensorsLogCollector : ILogCollector
    {
        /// <summary>
        /// Passed with the text to LogCollectionResult.FromContent in every non-null result, so all
        /// three outcomes below land under this same name.
        /// </summary>
        public string FileName => "Sensors.txt";
        public string Description => "Информация о сенсорах системы";

        /// <summary>
        /// Has three outcomes: null when cancelled, the collected text, or a short placeholder or
        /// error text under the same file name.
        /// </summary>
        public async Task<LogCollectionResult?> CollectAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The WMI queries and the 100 ms sampling pauses block, so they run off the
                // caller's thread.
                var result = await Task.Run(() => CollectSensorsInfo(cancellationToken));

                if (!string.IsNullOrEmpty(result))
                {
                    // This check after the await matters because the section helpers can catch a
                    // cancellation and write it as an error line; a cancelled run still ends in
                    // null here even though text came back.
                    cancellationToken.ThrowIfCancellationRequested();
                    Talritra.Logger.Log($"Информация о сенсорах собрана: ~{result.Length} символов");
                    return LogCollectionResult.FromContent(result, FileName);
                }
                else
                {
                    // CollectSensorsInfo returns null when cancelled, and that also lands in this
                    // branch; this check then throws and the catch below returns null, so only an
                    // uncancelled empty result gets the placeholder.
                    cancellationToken.ThrowIfCancellationRequested();
                    Talritra.Logger.Log("Информация о сенсорах пуста или не собрана");
                    return LogCollectionResult.FromContent("=== Информация о сенсорах ===\nИнформация отсутствует или недоступна.\n", FileName);
                }
            }
            catch (OperationCanceledException)
            {
                // Null tells the caller the run was cancelled, which keeps it distinct from the
                // placeholder and error texts.
                return null;
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log("Ошибка при сборе информации о сенсорах: " + ex.Message);
                // Any other failure still yields a file whose text holds the exception message.
                return LogCollectionResult.FromContent("=== Информация о сенсорах ===\nОшибка при сборе информации: " + ex.Message + "\n", FileName);
            }
        }

        /// <summary>
        /// Builds the report as a header with the local collection time, then four sections, each
        /// followed by a blank line. Returns null only when a cancellation escapes a section, for
        /// example from a helper's first check, which sits outside that helper's try.
        /// </summary>
        private string CollectSensorsInfo(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var sb = new StringBuilder();
            sb.AppendLine("=== Информация о сенсорах системы ===");
            sb.AppendLine($"Собрано: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Информация о процессоре
                CollectCpuInfo(sb, cancellationToken);
                sb.AppendLine();

                // Информация о памяти
                CollectMemoryInfo(sb, cancellationToken);
                sb.AppendLine();

                // Информация о сенсорах через WMI
                CollectHardwareSensors(sb, cancellationToken);
                sb.AppendLine();

                // Информация через Performance Counters
                CollectPerformanceCounters(sb, cancellationToken);
                sb.AppendLine();
            }
            catch (OperationCanceledException)
            {
                // The partial text is discarded, and CollectAsync maps the null to its own null
                // result.
                return null;
            }
            catch (Exception ex)
            {
                // Only exceptions that escape the section handlers reach this point; the text
                // built so far is kept and returned with the message appended.
                sb.AppendLine("Ошибка при сборе информации о сенсорах: " + ex.Message);
                Talritra.Logger.Log($"Ошибка в CollectSensorsInfo: {ex}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reports the first processor instance WMI returns: model, maker, core and thread counts,
        /// clock speeds and, when present, load. A missing string property prints as N/A.
        /// </summary>
        private void CollectCpuInfo(StringBuilder sb, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            sb.AppendLine("--- Процессор ---");
            
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
                cancellationToken.ThrowIfCancellationRequested();
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    var name = obj["Name"]?.ToString() ?? "N/A";
                    var manufacturer = obj["Manufacturer"]?.ToString() ?? "N/A";
                    // The unboxing cast needs a boxed uint or null; any other stored type throws
                    // InvalidCastException, which the generic catch below turns into an error line
                    // after the lines already written.
                    var cores = (uint?)obj["NumberOfCores"];
                    var threads = (uint?)obj["NumberOfLogicalProcessors"];
                    var maxClockSpeed = obj["MaxClockSpeed"]?.ToString() ?? "N/A";
                    var currentClockSpeed = obj["CurrentClockSpeed"]?.ToString() ?? "N/A";
                    
                    // Преобразуем частоту из MHz в GHz для удобства
                    var maxSpeedGHz = "N/A";
                    var currentSpeedGHz = "N/A";
                    
                    // Clock speeds come in MHz; 3600 becomes "3.60 GHz". A missing property leaves
                    // the text "N/A", TryParse fails, and the GHz part also stays N/A.
                    if (uint.TryParse(maxClockSpeed, out uint maxMhz))
                    {
                        maxSpeedGHz = $"{maxMhz / 1000.0:F2} GHz";
                    }
                    
                    if (uint.TryParse(currentClockSpeed, out uint currentMhz))
                    {
                        currentSpeedGHz = $"{currentMhz / 1000.0:F2} GHz";
                    }
                    
                    sb.AppendLine($"  Модель: {name}");
                    sb.AppendLine($"  Производитель: {manufacturer}");
                    sb.AppendLine($"  Физических ядер: {cores?.ToString() ?? "N/A"}");
                    sb.AppendLine($"  Логических процессоров: {threads?.ToString() ?? "N/A"}");
                    sb.AppendLine($"  Макс. частота: {maxSpeedGHz} ({maxClockSpeed} MHz)");
                    sb.AppendLine($"  Текущая частота: {currentSpeedGHz} ({currentClockSpeed} MHz)");
                    
                    // Получаем загрузку процессора
                    var loadPercentage = obj["LoadPercentage"];
                    // The load line is left out entirely when the property is absent or does not
                    // parse, so the section can have five or six lines.
                    if (loadPercentage != null && uint.TryParse(loadPercentage.ToString(), out uint load))
                    {
                        sb.AppendLine($"  Загрузка ЦП: {load}%");
                    }
                    
                    cancellationToken.ThrowIfCancellationRequested();
                    // Ends the loop after the first instance, so the details of any further
                    // processors are not written.
                    break; // Обычно только один процессор
                }
            }
            catch (ManagementException mgmtEx)
            {
                sb.AppendLine($"  Ошибка WMI при получении информации о ЦП: {mgmtEx.Message}");
            }
            catch (Exception ex)
            {
                // This also catches an OperationCanceledException raised inside the try, which
                // then appears as an error line; the check at the start of the next section, or
                // the one in CollectAsync, still stops the run.
                sb.AppendLine($"  Ошибка при получении информации о ЦП: {ex.Message}");
            }
        }

        /// <summary>
        /// Works in two stages: a per-module listing from WMI with a running total, then available
        /// and committed memory from performance counters. The counter stage has its own try, so a
        /// counter failure leaves the module listing in place.
        /// </summary>
        private void CollectMemoryInfo(StringBuilder sb, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            sb.AppendLine("--- Память ---");
            
            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory"))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // Running sum of module capacities in bytes, and a 1-based index used for the
                    // "Модуль N" headings.
                    ulong totalMemory = 0;
                    int moduleCount = 0;
                    
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        
                        moduleCount++;
                        // A missing Capacity becomes "0"; when the parse fails, the out value is
                        // also 0, so that module shows "0 Байт" and adds nothing to the total.
                        var capacity = obj["Capacity"]?.ToString() ?? "0";
                        if (ulong.TryParse(capacity, out ulong capacityBytes))
                        {
                            totalMemory += capacityBytes;
                        }
                        
                        cancellationToken.ThrowIfCancellationRequested();
                        
                        var speed = obj["Speed"]?.ToString() ?? "N/A";
                        var manufacturer = obj["Manufacturer"]?.ToString() ?? "N/A";
                        var partNumber = obj["PartNumber"]?.ToString() ?? "N/A";
                        
                        sb.AppendLine($"  Модуль {moduleCount}:");
                        sb.AppendLine($"    Производитель: {manufacturer}");
                        sb.AppendLine($"    Модель: {partNumber}");
                        sb.AppendLine($"    Объем: {FormatBytes(capacityBytes)}");
                        sb.AppendLine($"    Скорость: {speed} MHz");
                    }
                    
                    // The total is printed only when at least one module gave a nonzero parsable
                    // capacity; two modules of 8589934592 bytes give "16 GB".
                    if (totalMemory > 0)
                    {
                        sb.AppendLine($"  Общий объем физической памяти: {FormatBytes(totalMemory)}");
                    }
                    
                    cancellationToken.ThrowIfCancellationRequested();
                }
                
                cancellationToken.ThrowIfCancellationRequested();
                
                // Получаем информацию о доступной памяти
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // Available MBytes already reports megabytes, while Committed Bytes reports
                    // bytes and is converted below.
                    using var memCounter = new PerformanceCounter("Memory", "Available MBytes");
                    using var committedCounter = new PerformanceCounter("Memory", "Committed Bytes");
                    
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // PerformanceCounter требует предварительной инициализации
                    memCounter.NextValue();
                    committedCounter.NextValue();
                    
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // Ждем немного для получения актуальных значений
                    Thread.Sleep(100);
                    
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // These second reads, taken after the 100 ms pause, give the values that are
                    // printed; the first pair only primes the counters.
                    var availableMB = memCounter.NextValue();
                    var committedBytes = committedCounter.NextValue();
                    
                    sb.AppendLine($"  Доступно физической памяти: {availableMB:F0} MB");
                    // Divides by 1048576; 4294967296 committed bytes print as "4096 MB".
                    sb.AppendLine($"  Занято виртуальной памяти: {committedBytes / (1024f * 1024f):F0} MB");
                }
                catch (Exception perfEx)
                {
                    sb.AppendLine($"  Ошибка при получении счетчиков памяти: {perfEx.Message}");
                }
            }
            catch (ManagementException mgmtEx)
            {
                sb.AppendLine($"  Ошибка WMI при получении информации о памяти: {mgmtEx.Message}");
            }
            catch (Exception ex)
            {
                sb.AppendLine($"  Ошибка при получении информации о памяти: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs two independent queries, ACPI thermal zones in root\WMI and fans in root\CIMV2,
        /// each in its own try. Either query enumerating any instance marks the section as found.
        /// </summary>
        private void CollectHardwareSensors(StringBuilder sb, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            sb.AppendLine("--- Температура и вентиляторы (через WMI) ---");
            
            bool foundSensors = false;
            
            // Попытка получить температуру через WMI MSAcpi_ThermalZoneTemperature
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                using var searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSAcpi_ThermalZoneTemperature");
                cancellationToken.ThrowIfCancellationRequested();
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // Set as soon as any instance is enumerated, even one whose temperature prints
                    // N/A, so such a zone still suppresses the fallback text.
                    foundSensors = true;
                    var instanceName = obj["InstanceName"]?.ToString() ?? "N/A";
                    var temp = obj["CurrentTemperature"];
                    
                    // Only a boxed uint or int is converted; null or any other type prints N/A for
                    // that zone.
                    if (temp != null && (temp.GetType() == typeof(uint) || temp.GetType() == typeof(int)))
                    {
                        // Температура в десятых долях Кельвина, преобразуем в Цельсий
                        var tempValue = Convert.ToDouble(temp);
                        // The value is in tenths of a kelvin: 3032 becomes 303.2 K, which is about
                        // 30 °C after subtracting 273.15.
                        var celsius = tempValue / 10.0 - 273.15;
                        sb.AppendLine($"  Температура ({instanceName}): {celsius:F1} °C");
                    }
                    else
                    {
                        sb.AppendLine($"  Температура ({instanceName}): N/A");
                    }
                    
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (ManagementException)
            {
                // WMI может быть недоступен
            }
            catch (Exception ex)
            {
                // Non-WMI failures are only logged and add nothing to the report, while a
                // ManagementException above is ignored without a log line.
                Talritra.Logger.Log("Ошибка при получении температуры: " + ex.Message);
            }
            
            // Sits between the two try blocks, so a cancellation here leaves the method and
            // reaches CollectSensorsInfo, which returns null.
            cancellationToken.ThrowIfCancellationRequested();
            
            // Попытка получить информацию о вентиляторах через WMI
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Fan");
                cancellationToken.ThrowIfCancellationRequested();
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    foundSensors = true;
                    var name = obj["Name"]?.ToString() ?? "N/A";
                    var status = obj["Status"]?.ToString() ?? "N/A";
                    var desiredSpeed = obj["DesiredSpeed"];
                    
                    var speedStr = "N/A";
                    // The raw value is printed through its own ToString, with "RPM" added; no
                    // conversion is applied.
                    if (desiredSpeed != null)
                    {
                        speedStr = $"{desiredSpeed} RPM";
                    }
                    
                    sb.AppendLine($"  Вентилятор: {name}");
                    sb.AppendLine($"    Статус: {status}");
                    sb.AppendLine($"    Скорость: {speedStr}");
                    
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (ManagementException)
            {
                // WMI может быть недоступен для вентиляторов
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log("Ошибка при получении информации о вентиляторах: " + ex.Message);
            }
            
            // The fallback text appears when neither query enumerated an instance, and that
            // includes the case where both queries failed.
            if (!foundSensors)
            {
                sb.AppendLine("  Информация о температуре/вентиляторах недоступна через стандартные WMI классы.");
                sb.AppendLine("  Для получения этой информации могут потребоваться специализированные драйверы или библиотеки.");
            }
        }

        /// <summary>
        /// Takes two timed samples: total CPU time, then total disk read and write rates. Each
        /// sample has its own try, so a missing counter category affects only its own lines.
        /// </summary>
        private void CollectPerformanceCounters(StringBuilder sb, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            sb.AppendLine("--- Счетчики производительности ---");
            
            try
            {
                // Загрузка ЦП
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // The "_Total" instance gives one figure across all logical processors.
                    using var cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // Первое значение - это инициализация
                    cpuCounter.NextValue();
                    // The first NextValue of a rate counter returns 0, so the value printed is the
                    // second read, averaged over this 100 ms gap.
                    Thread.Sleep(100);
                    var cpuUsage = cpuCounter.NextValue();
                    
                    sb.AppendLine($"  Загрузка ЦП (Performance Counter): {cpuUsage:F1}%");
                    
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception cpuEx)
                {
                    sb.AppendLine($"  Ошибка при получении загрузки ЦП: {cpuEx.Message}");
                }
                
                cancellationToken.ThrowIfCancellationRequested();
                
                // Информация о диске
                try
                {
                    // Bytes-per-second counters across all physical disks, sampled in the same
                    // prime, wait and read pattern as the CPU counter.
                    using var diskReadCounter = new PerformanceCounter("PhysicalDisk", "Disk Read Bytes/sec", "_Total");
                    using var diskWriteCounter = new PerformanceCounter("PhysicalDisk", "Disk Write Bytes/sec", "_Total");
                    
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    diskReadCounter.NextValue();
                    diskWriteCounter.NextValue();
                    
                    Thread.Sleep(100);
                    
                    var readKB = diskReadCounter.NextValue();
                    var writeKB = diskWriteCounter.NextValue();
                    
                    // The cast to ulong drops the fraction before formatting: 1536.7 bytes per
                    // second prints as "1.5 KB/с", and 0 prints as "0 Байт/с".
                    sb.AppendLine($"  Чтение с диска: {FormatBytes((ulong)readKB)}/с");
                    sb.AppendLine($"  Запись на диск: {FormatBytes((ulong)writeKB)}/с");
                    
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception diskEx)
                {
                    sb.AppendLine($"  Ошибка при получении информации о диске: {diskEx.Message}");
                }
            }
            catch (Exception ex)
            {
                // Both inner blocks catch everything, so this handler mainly sees a cancellation
                // thrown by the check between them, written as an error line; CollectAsync's final
                // check then returns null.
                sb.AppendLine($"  Ошибка при получении счетчиков производительности: {ex.Message}");
            }
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches TB, then prints at
        /// most two decimals.
        /// </summary>
        private string FormatBytes(ulong bytes)
        {
            if (bytes == 0)
                return "0 Байт";

            string[] sizes = { "Байт", "KB", "MB", "GB", "TB" };
            double len = bytes;
            int order = 0;
            
            // The unit is capped at TB, so 2^50 bytes prints as "1024 TB" instead of moving to a
            // larger unit.
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            // The "0.##" format drops trailing zeros: 1536 gives "1.5 KB", and 1048576 gives "1
            // MB".
            return $"{len:0.##} {sizes[order]}";
        }
    }
}
