using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace Most;

/// <summary>
/// Сервис для обеспечения единственного запуска приложения.
/// </summary>
public static class SingleInstanceManager
{
    /// <summary>
    /// This machine-local name is shared by every instance, and detection works only between
    /// processes using the same name.
    /// </summary>
    private const string PipeName = "KorabliMostSingleInstancePipe";
    private static NamedPipeServerStream? _pipeServer;
    /// <summary>
    /// Set only once this process owns the pipe server. Cleanup, the listener restart and the
    /// exit-time save all depend on it.
    /// </summary>
    private static bool _isFirstInstance;

    /// <summary>
    /// Проверяет, является ли текущий экземпляр первым.
    /// </summary>
    /// <returns>true, если это первый экземпляр</returns>
    public static bool IsThisInstanceFirst()
    {
        // Returns the cached answer without touching the pipe, so it means something only after
        // IsFirstInstance has run.
        return _isFirstInstance;
    }

    /// <summary>
    /// Проверяет, запущен ли уже другой экземпляр приложения.
    /// </summary>
    /// <returns>true, если это первый экземпляр</returns>
    public static bool IsFirstInstance()
    {
        if (_isFirstInstance)
        {
            return true; // Уже определили, что это первый экземпляр
        }

        try
        {
            // maxNumberOfServerInstances is 1, so this throws IOException when another process
            // already owns the name. That exception is the detection signal.
            _pipeServer = new NamedPipeServerStream(
                PipeName,
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous);
            _isFirstInstance = true;
            return true; // Успешно создали Server - это первый экземпляр
        }
        catch (IOException)
        {
            // Проверяем, действительно ли запущен другой экземпляр
            if (IsOtherInstanceRunning())
            {
                // Другой экземпляр запущен - отправляем команду активации
                ActivateRunningInstance();
                // The probe above used the running server's only connection. The activation call
                // connects again once that server has re-created its pipe.
                return false;
            }

            // Старый Pipe не используется - пробуем создать новый
            try
            {
                // Reached when the name is taken but no server answered within a second. Failing
                // this one retry is treated as another instance running.
                _pipeServer = new NamedPipeServerStream(
                    PipeName,
                    PipeDirection.InOut,
                    1,
                    PipeTransmissionMode.Message,
                    PipeOptions.Asynchronous);
                _isFirstInstance = true;
                return true;
            }
            catch (IOException)
            {
                // Не смогли создать Pipe - вероятно, другой экземпляр запущен
                return false;
            }
        }
    }

    /// <summary>
    /// Проверяет, есть ли другой экземпляр приложения, запущенный как сервер.
    /// </summary>
    /// <returns>true, если другой экземпляр запущен</returns>
    private static bool IsOtherInstanceRunning()
    {
        try
        {
            // A successful client connection means a server is listening. The client is disposed
            // without writing, which the listener reads as a null line.
            using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            // The timeout is in milliseconds. If no server answers, it throws, and the catch maps
            // that to false.
            client.Connect(1000); // Быстрое подключение
            return client.IsConnected;
        }
        catch
        {
            return false; // Не удалось подключиться - другой экземпляр не запущен
        }
    }

    /// <summary>
    /// Отправляет команду активации запущенному экземпляру приложения.
    /// </summary>
    public static void ActivateRunningInstance()
    {
        // Sends the one-line ACTIVATE command that OnClientConnected matches exactly. Errors go
        // only to debug output.
        try
        {
            using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
            client.Connect(1000); // Подключиться на 1 секунду

            // Flush before the using blocks close the pipe, so the line reaches the server.
            using var writer = new StreamWriter(client);
            writer.WriteLine("ACTIVATE");
            writer.Flush();
        }
        catch (Exception ex)
        {
            // Логгируем ошибку, но не бросаем исключение (приложение может быть еще не готово)
            System.Diagnostics.Debug.WriteLine($"Ошибка при активации: {ex.Message}");
        }
    }

    /// <summary>
    /// Начинает прослушивание сообщений от других экземпляров.
    /// </summary>
    public static void StartListening()
    {
        // Does nothing in a process that did not win the pipe.
        if (_isFirstInstance && _pipeServer != null)
        {
            _pipeServer.BeginWaitForConnection(OnClientConnected, null);
        }
    }

    /// <summary>
    /// Обработчик подключения клиента.
    /// </summary>
    private static void OnClientConnected(IAsyncResult result)
    {
        try
        {
            if (_pipeServer?.IsConnected == false) // Используем оператор ?.==false для надежности
            {
                _pipeServer.EndWaitForConnection(result);
            }

            // Disposing the reader also disposes the pipe server, and the finally block then
            // builds a fresh one.
            using var reader = new StreamReader(_pipeServer!);
            var message = reader.ReadLine();

            // Any other line is ignored, including null from a client that wrote nothing. The
            // callback runs on a pool thread, so window work is posted to the UI dispatcher
            // without waiting.
            if (message == "ACTIVATE")
            {
                // Активируем главный экземпляр в UI потоке
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    ActivateMainWindow();
                }));
            }
        }
        catch (Exception ex)
        {
            // Тихо игнорируем ошибки
            System.Diagnostics.Debug.WriteLine($"Ошибка в OnClientConnected: {ex.Message}");
        }
        finally
        {
            // Продолжаем слушать
            if (_isFirstInstance)
            {
                try
                {
                    _pipeServer?.Dispose();
                    // A server stream serves one client, so a new one is created and awaited after
                    // every connection to keep accepting activation requests. If creation fails,
                    // listening stops for the rest of the run.
                    _pipeServer = new NamedPipeServerStream(
                        PipeName,
                        PipeDirection.InOut,
                        1,
                        PipeTransmissionMode.Message,
                        PipeOptions.Asynchronous);
                    _pipeServer.BeginWaitForConnection(OnClientConnected, null);
                }
                catch (Exception ex)
                {
                    // Если не можем создать новый Server - останавливаем
                    System.Diagnostics.Debug.WriteLine($"Не удалось создать новый Pipe: {ex.Message}");
                }
            }
        }
    }

    /// <summary>
    /// Активирует главное окно приложения.
    /// </summary>
    private static void ActivateMainWindow()
    {
        try
        {
            // Falls back to the main view's window when the application has no MainWindow set yet.
            if (Application.Current?.MainWindow != null)
            {
                ActivateWindow(Application.Current.MainWindow);
            }
            else if (Most.UI.Context.MainView != null)
            {
                ActivateWindow(Most.UI.Context.MainView.MainWindow);
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Ошибка при активации окна: {ex.Message}");
        }
    }

    /// <summary>
    /// Активирует переданное окно с гарантированным выходом из трея.
    /// </summary>
    private static void ActivateWindow(Window window)
    {
        try
        {
            // When a close strategy is registered, it handles tray restoration. Otherwise the
            // window is un-minimized, returned to the taskbar, shown and activated.
            var closeStrategy = Talritra.ServiceLocator.GetService<Most.Common.Services.WindowCloseStrategy.IWindowCloseStrategy>();
            if (closeStrategy != null)
            {
                closeStrategy.RestoreFromTray(window);
            }
            else
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }

                window.ShowInTaskbar = true;

                window.Show();
                window.Activate();
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Ошибка при активации окна: {ex.Message}");
        }
    }

    /// <summary>
    /// Закрывает все ресурсы, связанные с Pipe.
    /// </summary>
    public static void Cleanup()
    {
        // Only the first instance owns a server to release.
        if (_isFirstInstance)
        {
            try
            {
                _pipeServer?.Close(); // Метод Close более явный, чем Dispose для Pipe ресурсов
                _pipeServer?.Dispose();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Ошибка при закрытии Pipe: {ex.Message}");
            }
        }
    }
}
