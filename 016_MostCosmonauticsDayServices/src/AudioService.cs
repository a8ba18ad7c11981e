using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Most.CosmonauticsDay.Services
{
    /// <summary>
    /// Сервис для управления аудио воспроизведением
    /// </summary>
    public class AudioService : IDisposable
    {
        /// <summary>
        /// Null after Dispose, which is why the public members check for null.
        /// </summary>
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// Ticks on the UI thread, so fade steps touch the player on the thread that owns it.
        /// </summary>
        private DispatcherTimer _fadeTimer;
        /// <summary>
        /// Goal of the current fade, clamped to 0..1.
        /// </summary>
        private double _targetVolume;
        /// <summary>
        /// Fade length in seconds, with a floor of 0.1.
        /// </summary>
        private double _fadeDuration;
        /// <summary>
        /// Tells the tick which way the fade runs. Only a finished fade-out stops playback.
        /// </summary>
        private bool _isFadingIn;
        private bool _isDisposed;
        private string _tempFilePath;
        /// <summary>
        /// Recorded before the load attempt and compared on the next call.
        /// </summary>
        private string _lastLoadedPath;
        /// <summary>
        /// Set only by MediaOpened, and cleared when a reload begins and by MediaFailed.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// True from PlayWithFade until some stop path runs. StopWithFade requires it.
        /// </summary>
        private bool _isPlayingInternally;

        /// <summary>
        /// Признак загрузки звука
        /// </summary>
        public bool IsLoaded => _isLoaded;

        /// <summary>
        /// Событие изменения громкости
        /// </summary>
        public event EventHandler<double> VolumeChanged;

        /// <summary>
        /// Событие изменения состояния воспроизведения
        /// </summary>
        public event EventHandler<bool> PlaybackStateChanged;

        /// <summary>
        /// Конструктор
        /// </summary>
        public AudioService()
        {
            // Starts muted, so opening media makes no sound before a fade sets the volume.
            _mediaPlayer = new MediaPlayer { Volume = 0 };
            _mediaPlayer.MediaEnded += OnMediaEnded;
            _mediaPlayer.MediaFailed += OnMediaFailed;
            _mediaPlayer.MediaOpened += OnMediaOpened;

            // 50 ms gives 20 ticks per second, which the step formula in OnFadeTick assumes.
            _fadeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(50),
                IsEnabled = false
            };
            _fadeTimer.Tick += OnFadeTick;
        }

        /// <summary>
        /// Асинхронная загрузка звука
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LoadAsync(string soundPath)
        {
            if (_isDisposed) return false;
            // The same path already opened returns true without reopening.
            if (_isLoaded && _lastLoadedPath == soundPath)
                return true;

            _lastLoadedPath = soundPath;

            try
            {
                // The player belongs to the application's UI thread. True means the open was
                // requested, while readiness arrives later through MediaOpened.
                return await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // The previous media is stopped and closed, and the loaded flag is
                        // cleared, so nothing plays the old sound while the new one opens.
                        _mediaPlayer.Stop();
                        _mediaPlayer.Close();
                        _isLoaded = false;

                        if (soundPath.StartsWith("pack://"))
                        {
                            return LoadFromResource(soundPath);
                        }
                        else
                        {
                            return System.IO.File.Exists(soundPath) && LoadFromFile(soundPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"[Audio] Load error: {ex.Message}");
                        return false;
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches failures of the dispatcher call itself, such as no current Application.
                Trace.WriteLine($"[Audio] LoadAsync error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Проверка, воспроизводится ли звук в данный момент
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                // Playing is inferred from the position, not from _isPlayingInternally.
                if (_isDisposed || _mediaPlayer == null || !_isLoaded)
                    return false;

                TimeSpan duration = _mediaPlayer.NaturalDuration.TimeSpan;
                TimeSpan position = _mediaPlayer.Position;

                if (duration == TimeSpan.Zero)
                    return false;

                // Position must lie strictly between 0 and the duration, so right after Play at
                // position 0 this reports false.
                return position > TimeSpan.Zero && position < duration;
            }
        }

        /// <summary>
        /// Установка громкости
        /// </summary>
        public void SetVolume(double volume)
        {
            if (_isDisposed || _mediaPlayer == null)
                return;

            // Clamps inside the UI action, so 1.4 becomes 1 and -0.2 becomes 0. A fade in progress
            // continues toward its target from this new level.
            ExecuteInUIThread(() =>
            {
                volume = Math.Max(0, Math.Min(1, volume));
                _mediaPlayer.Volume = volume;
                VolumeChanged?.Invoke(this, volume);
            });
        }

        private bool LoadFromResource(string resourcePath)
        {
            try
            {
                var resourceInfo = Application.GetResourceStream(new Uri(resourcePath, UriKind.Absolute));
                if (resourceInfo == null)
                {
                    Trace.WriteLine($"[Audio] Resource not found: {resourcePath}");
                    return false;
                }

                // The previous temp copy is deleted first, and deletion errors are ignored.
                if (!string.IsNullOrEmpty(_tempFilePath) && System.IO.File.Exists(_tempFilePath))
                {
                    try { System.IO.File.Delete(_tempFilePath); } catch { }
                }

                // The resource's extension is appended to the generated temp name, as in
                // name.tmp.wav.
                _tempFilePath = Path.GetTempFileName() + Path.GetExtension(resourcePath);

                // Both streams are closed before Open, so the copy is complete when the player
                // reads it.
                using (Stream stream = resourceInfo.Stream)
                using (FileStream fileStream = System.IO.File.Create(_tempFilePath))
                {
                    stream.CopyTo(fileStream);
                }

                // Open is asynchronous, and success shows up only through MediaOpened.
                _mediaPlayer.Open(new Uri(_tempFilePath));
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Audio] LoadFromResource error: {ex.Message}");
                return false;
            }
        }

        private bool LoadFromFile(string filePath)
        {
            try
            {
                // Made absolute because the Uri constructor here needs an absolute path.
                _mediaPlayer.Open(new Uri(Path.GetFullPath(filePath)));
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Audio] LoadFromFile error: {ex.Message}");
                return false;
            }
        }

        private void OnMediaOpened(object sender, EventArgs e)
        {
            // The only place the loaded flag becomes true.
            _isLoaded = true;
        }

        /// <summary>
        /// Воспроизведение с плавным изменением громкости
        /// </summary>
        public void PlayWithFade(double targetVolume, double fadeInDuration)
        {
            if (_isDisposed || !_isLoaded)
                return;

            ExecuteInUIThread(() =>
            {
                try
                {
                    // Any running fade is cancelled and the player rewound, so each call restarts
                    // the sound from the beginning.
                    _fadeTimer.Stop();
                    // Стоп + Пауза для сброса состояния
                    _mediaPlayer.Pause();
                    _mediaPlayer.Stop();
                    _mediaPlayer.Position = TimeSpan.Zero;
                    _isPlayingInternally = false;

                    _targetVolume = Math.Max(0, Math.Min(1, targetVolume));
                    // Durations below 0.1 s are raised to 0.1 s.
                    _fadeDuration = Math.Max(0.1, fadeInDuration);
                    _isFadingIn = true;

                    // Starts from silence, and the timer ramps toward _targetVolume.
                    _mediaPlayer.Volume = 0;

                    _mediaPlayer.Play();
                    _isPlayingInternally = true;

                    _fadeTimer.Start();

                    PlaybackStateChanged?.Invoke(this, true);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Audio] Playback error: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Остановка с плавным затуханием
        /// </summary>
        public void StopWithFade(double fadeOutDuration)
        {
            // Only applies while this class started playback. Otherwise the call does nothing.
            if (_isDisposed || !_isLoaded || !_isPlayingInternally)
                return;

            ExecuteInUIThread(() =>
            {
                _targetVolume = 0;
                _fadeDuration = Math.Max(0.1, fadeOutDuration);
                _isFadingIn = false;

                // If a fade-in is still running, the same timer is retargeted and the ramp
                // reverses from the current level.
                if (!_fadeTimer.IsEnabled)
                    _fadeTimer.Start();
            });
        }

        /// <summary>
        /// Экстренная остановка
        /// </summary>
        public void StopImmediate()
        {
            if (_isDisposed)
                return;

            // On the UI thread the stop runs at once. From other threads it is queued, and
            // disposal is checked again when it runs.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ExecuteStopImmediate();
            }
            else
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (!_isDisposed)
                        ExecuteStopImmediate();
                });
            }
        }

        private void ExecuteStopImmediate()
        {
            Trace.WriteLine("[Audio] StopImmediate called");
            _fadeTimer.Stop();

            // Pause and stop only when media is open, but the flag, volume and event are reset in
            // every case.
            if (_isLoaded)
            {
                _mediaPlayer.Pause();
                _mediaPlayer.Stop();

                // Сброс позиции
                Trace.WriteLine($"[Audio] Position reset: {_mediaPlayer.Position}");
            }

            _isPlayingInternally = false;
            _mediaPlayer.Volume = 0;
            PlaybackStateChanged?.Invoke(this, false);
        }

        private void OnFadeTick(object sender, EventArgs e)
        {
            if (_isDisposed || !_isLoaded)
            {
                _fadeTimer.Stop();
                return;
            }

            try
            {
                double currentVolume = _mediaPlayer.Volume;

                // The formula divides by the duration, so it must stay positive.
                if (_fadeDuration <= 0) _fadeDuration = 0.1;

                // 0.05s tick -> 20 ticks per second
                double volumeStep = (_targetVolume - currentVolume) / (_fadeDuration * 20.0);

                // Within 0.01 of the target, the volume snaps to it exactly and the timer stops.
                if (Math.Abs(_targetVolume - currentVolume) < 0.01)
                {
                    _mediaPlayer.Volume = _targetVolume;
                    _fadeTimer.Stop();

                    // Если это был Fade Out (target = 0)
                    if (!_isFadingIn && _targetVolume == 0)
                    {
                        _mediaPlayer.Pause();
                        _mediaPlayer.Stop();
                        _mediaPlayer.Position = TimeSpan.Zero;
                        _isPlayingInternally = false;
                        PlaybackStateChanged?.Invoke(this, false);
                    }
                    else if (_isFadingIn)
                    {
                        _isFadingIn = false;
                    }

                    VolumeChanged?.Invoke(this, _mediaPlayer.Volume);
                }
                else
                {
                    // Clamped so overshoot cannot leave the 0..1 range.
                    double newVolume = Math.Max(0, Math.Min(1, currentVolume + volumeStep));
                    _mediaPlayer.Volume = newVolume;
                    VolumeChanged?.Invoke(this, newVolume);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Audio] Fade tick error: {ex.Message}");
                // The timer is stopped after any tick error so the failure does not repeat every
                // 50 ms.
                _fadeTimer.Stop();
            }
        }

        /// <summary>
        /// At natural end the player is rewound and muted, and the sound does not restart.
        /// </summary>
        private void OnMediaEnded(object sender, EventArgs e)
        {
            if (_isDisposed) return;
            _fadeTimer.Stop();
            _mediaPlayer.Volume = 0;
            _mediaPlayer.Position = TimeSpan.Zero;
            _isPlayingInternally = false;
            PlaybackStateChanged?.Invoke(this, false);
        }

        private void OnMediaFailed(object sender, ExceptionEventArgs e)
        {
            _fadeTimer.Stop();
            // Play requests are ignored until a later load opens successfully. Because the flag is
            // cleared, the same path is not skipped on retry.
            _isLoaded = false;
            _isPlayingInternally = false;
            PlaybackStateChanged?.Invoke(this, false);
            Trace.WriteLine($"[Audio] Media Failed: {e.ErrorException?.Message}");
        }

        private void ExecuteInUIThread(Action action)
        {
            // Without an application dispatcher the action is dropped silently.
            if (Application.Current == null || Application.Current.Dispatcher == null)
                return;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Invoke is synchronous, so the calling thread blocks until the action finishes.
                Application.Current.Dispatcher.Invoke(action);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            // Set before the marshalled cleanup, so concurrent calls to the public members return
            // early.
            _isDisposed = true;

            ExecuteInUIThread(() =>
            {
                if (_fadeTimer != null)
                {
                    _fadeTimer.Stop();
                    _fadeTimer.Tick -= OnFadeTick;
                    _fadeTimer = null;
                }

                if (_mediaPlayer != null)
                {
                    _mediaPlayer.MediaEnded -= OnMediaEnded;
                    _mediaPlayer.MediaFailed -= OnMediaFailed;
                    _mediaPlayer.MediaOpened -= OnMediaOpened;
                    _mediaPlayer.Pause();
                    _mediaPlayer.Stop();
                    _mediaPlayer.Close();
                    _mediaPlayer = null;
                }
            });

            // Temp file removal runs on the calling thread after the player has closed the file.
            if (!string.IsNullOrEmpty(_tempFilePath) && System.IO.File.Exists(_tempFilePath))
            {
                try
                {
                    System.IO.File.Delete(_tempFilePath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Audio] Error deleting temp file: {ex.Message}");
                }
                _tempFilePath = null;
            }
        }
    }
}
