/*
 * Finds other running copies of an executable through a WMI query on Win32_Process, brings a found
 * process's main window to the front, starts programs and ends processes. The IsRunning overloads
 * all lead into the (processId, processPath) form. That form queries by file name, then compares
 * normalized full paths and skips the given id. As a result, the parameterless overload finds a
 * second instance of this application, while the path-only overloads pass -1 to accept any
 * process. Found processes are returned as System.Diagnostics.Process objects, which SwitchTo and
 * Kill take. IsRunning and Kill log exceptions instead of throwing them; SwitchTo and Run have no
 * handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;

using Talritra.Model;

namespace Talritra
{
    public static class Process
    {
        private const string ProcessClassName = "Win32_Process";

        private const string ProcessNameProperty = "Name";

        private const string ProcessIdProperty = "ProcessId";

        private const string ProcessPathProperty = "ExecutablePath";

        /// <summary>
        /// Only these three properties are fetched by the WMI query, and the loop reads ProcessId
        /// and ExecutablePath from each result.
        /// </summary>
        private static readonly string[] ProcessProperties = { ProcessNameProperty, ProcessIdProperty, ProcessPathProperty };

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(nint hWnd);
        
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(nint hWnd, int nCmdShow);

        /// <summary>Проверяет, свёрнут ли он?</summary>
        /// <param name="hWnd">Handle</param>
        /// <returns>True, если свёрнут, иначе False</returns>
        [DllImport("user32.dll")]
        private static extern bool IsIconic(nint hWnd);

        /// <summary>Parameters the window creation procedure.Скрыть окно и активировать другое окно</summary>
        private const int SW_HIDE = 0x00;

        /// <summary>Parameters the window creation procedure.Активизировать и отобразить окно</summary>
        private const int SW_SHOWMINIMIZED = 0x02;

        /// <summary>Parameters the window creation procedure.Максимизировать окно</summary>
        private const int SW_MAXIMIZE = 0x03;

        /// <summary>Parameters the window creation procedure.Активизировать и отобразить окно в текущих размерах и положении</summary>
        private const int SW_SHOW = 0x05;

        /// <summary>Parameters the window creation procedure.Минимизировать окно</summary>
        private const int SW_MINIMIZE = 0x06;

        /// <summary>Parameters the window creation procedure.Отобразить окно в текущих размерах и положении, но неактивным</summary>
        private const int SW_SHOWMINNOACTIVE = 0x07;

        /// <summary>Parameters the window creation procedure.Отобразить окно неактивным</summary>
        private const int SW_SHOWNA = 0x08;

        /// <summary>Parameters the window creation procedure.Активизировать и отобразить окно в его первоначальных размерах и положении</summary>
        private const int SW_RESTORE = 0x09;

        /// <summary>Parameters the window creation procedure.Свернуть окно, даже если поток-владелец окна не отвечает</summary>
        private const int SW_FORCEMINIMIZE = 11;

        /// <summary>
        /// Looks for another process started from this application's assembly file; passing the
        /// current id keeps the current process from matching itself.
        /// </summary>
        public static bool IsRunning(out System.Diagnostics.Process process)
        {
            int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            string processPath = Application.ResourceAssembly.Location;
            return IsRunning(processId, processPath, out process);
        }

        /// <summary>
        /// Checks each executable's FullPath in collection order and stops at the first running
        /// one. Every inner call resets process to null first, so when nothing matches, process
        /// ends as null and the result is false.
        /// </summary>
        public static bool IsRunning(Executables executables, out System.Diagnostics.Process process)
        {
            process = null;

            foreach (Executable executable in executables)
            {
                if (IsRunning(executable.FullPath, out process))
                {
                    break;
                }
            }

            return process != null;
        }

        /// <summary>
        /// -1 matches no real id, because the comparison widens the uint process id and this int to
        /// long, so any process with a matching path is accepted.
        /// </summary>
        public static bool IsRunning(string processPath, out System.Diagnostics.Process process)
        {
            return IsRunning(-1, processPath, out process);
        }

        public static bool IsRunning(string processPath)
        {
            return IsRunning(-1, processPath, out _);
        }

        /// <summary>
        /// Returns true with the first process whose executable path matches processPath and whose
        /// id is not processId; returns false when nothing matches or when any step throws, since
        /// the exception is only logged.
        /// </summary>
        public static bool IsRunning(int processId, string processPath, out System.Diagnostics.Process process)
        {
            process = null;

            try
            {
                string processName = Path.GetFileName(processPath);
                // Backslashes and single quotes are escaped so the file name can sit inside the
                // quoted WQL literal, for example a'b.exe becomes a\'b.exe.
                string queryName = processName?.Replace("\\", "\\\\").Replace("'", "\\'");
                // Both this path and each result's path go through Factory.Path.Normalize before
                // the equality test below, so they are compared in the same form.
                processPath = Factory.Path.Normalize(processPath);
                // The query filters only on Name, which unrelated programs can share, so the path
                // test in the loop decides the real match.
                ManagementObjectSearcher mos = new ManagementObjectSearcher(new SelectQuery(ProcessClassName, $"{ProcessNameProperty} = '{queryName}' ", ProcessProperties));

                foreach (ManagementBaseObject currProcess in mos.Get())
                {
                    // WMI returns ProcessId as an unsigned 32-bit value, so it is unboxed as uint
                    // before the comparison with the int id.
                    uint currentProcessId = (uint)currProcess[ProcessIdProperty];
                    string currentProcessPath = (string)currProcess[ProcessPathProperty];
                    Logger.Log($"[IsRunning] itemId: {currentProcessId}");
                    Logger.Log($"[IsRunning] itemPath: {currentProcessPath}");
                    Logger.Log($"[IsRunning] processId: {processId}");
                    Logger.Log($"[IsRunning] processPath: {processPath}");

                    // With processId -1 only the path test matters; with the current id, the
                    // running instance is skipped and only another copy counts.
                    if (currentProcessId != processId && Factory.Path.Normalize(currentProcessPath) == processPath)
                    {
                        Logger.Log($"IsProcessAlreadyStarted: {processName} ({currentProcessId}) '{currentProcessPath}'");
                        // GetProcessById throws if the process has exited since the query; the
                        // catch below then logs it and the method returns false.
                        process = System.Diagnostics.Process.GetProcessById((int)currentProcessId);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }

            return false;
        }

        /// <summary>
        /// Does nothing for null. When IsIconic reports the window minimized it is restored first,
        /// then it is brought to the foreground and shown at its current size and position; each
        /// Win32 result is only logged.
        /// </summary>
        public static void SwitchTo(System.Diagnostics.Process process)
        {
            if (process != null)
            {
                bool result = false;
                nint hWnd = process.MainWindowHandle;
                Logger.Log($"SwitchToProcess: {process.ProcessName}");

                if (IsIconic(hWnd))
                {
                    result = ShowWindow(hWnd, SW_RESTORE);
                    Logger.Log($"ShowWindow: {result}");
                }

                result = SetForegroundWindow(hWnd);
                Logger.Log($"SetForegroundWindow: {result}");
                result = ShowWindow(hWnd, SW_SHOW);
                Logger.Log($"ShowWindow: {result}");
            }
        }

        /// <summary>
        /// Starts path directly without the shell, so path must name an executable file rather than
        /// a document or a URL.
        /// </summary>
        public static void Run(string path, string arguments = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo
            {
                UseShellExecute = false,
                FileName = path,
                Arguments = arguments,
            };
            Run(psi);
        }

        /// <summary>
        /// Null is ignored. A missing file is only logged with " not found" and nothing starts; the
        /// log puts a space before non-empty arguments, for example "Run: a.exe -x".
        /// </summary>
        public static void Run(ProcessStartInfo psi)
        {
            if (psi != null)
            {
                bool fileExists = Storage.File.Exists(psi.FileName);
                string arguments = string.IsNullOrEmpty(psi.Arguments) ? "" : " " + psi.Arguments;
                string exists = fileExists ? string.Empty : " not found";

                Logger.Log($"Run: {psi.FileName}{arguments}{exists}");

                if (fileExists)
                {
                    // The returned Process object is disposed at once; this releases only the
                    // handle held here and neither waits for nor ends the started program.
                    using (System.Diagnostics.Process.Start(psi))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Kills the process and blocks until it has exited; null is ignored, and any exception,
        /// such as one for a process that has already ended, is logged instead of thrown.
        /// </summary>
        public static void Kill(System.Diagnostics.Process process)
        {
            if (process != null)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception exception)
                {
                    Logger.Log(exception);
                }
            }
        }
    }
}
