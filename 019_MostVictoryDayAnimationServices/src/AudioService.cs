/*
 * Plays one sound at a time through a WPF MediaPlayer, with timed volume ramps. Every player call
 * is sent to the application dispatcher. LoadAsync opens a file path directly, or first copies a
 * pack resource to a temporary file. The player's MediaOpened event is what marks the sound as
 * loaded. PlayWithFade restarts from position zero at volume 0, and a 50 ms DispatcherTimer moves
 * the volume toward the target. StopWithFade retargets that ramp to 0, and the timer stops
 * playback when it arrives. StopImmediate halts without a ramp. VolumeChanged and
 * PlaybackStateChanged report each change.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Most.VictoryDayAnimation.Services
{
    /// <summary>
    /// Аудио-сервис с полным контролем воспроизведения
    /// </summary>
    public class AudioService : IDisposable
    {
        private MediaPlayer _mediaPlayer;
        private System.Windows.Threading.DispatcherTimer _fadeTimer;
        /// <summary>
        /// The target volume, the fade length in seconds and the direction flag describe the ramp
        /// the timer is working toward. PlayWithFade and StopWithFade overwrite all three.
        /// </summary>
        private double _targetVolume;
        private double _fadeDuration;
        private bool _isFadingIn;
        private bool _isDisposed;
        /// <summary>
        /// The temporary copy of the most recent pack resource. It is deleted before the next
        /// resource load and on Dispose.
        /// </summary>
        private string _tempFilePath;
        private string _lastLoadedPath;
        /// <summary>
        /// Becomes true only when the player raises MediaOpened, not when Open is called. It turns
        /// false again when a new load starts or the media fails.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Records that this class started playback and has not stopped it since. StopWithFade
        /// depends on it, while IsPlaying reads the player position instead.
        /// </summary>
        private bool _isPlayingInternally;

        public bool IsLoaded => _isLoaded;
        public event EventHandler<double> VolumeChanged;
        public event EventHandler<bool> PlaybackStateChanged;

        public AudioService()
        {
            _mediaPlayer = new MediaPlayer { Volume = 0 };

            _mediaPlayer.MediaEnded += OnMediaEnded;
            _mediaPlayer.MediaFailed += OnMediaFailed;
            _mediaPlayer.MediaOpened += OnMediaOpened;

            // Ticks every 50 ms, giving 20 ticks per second; OnFadeTick relies on that factor of
            // 20.
            _fadeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50), IsEnabled = false };
            _fadeTimer.Tick += OnFadeTick;
        }

        public async Task<bool> LoadAsync(string soundPath)
        {
            if (_isDisposed) return false;

            // A repeat load of the same path is skipped only after the player has actually opened
            // it.
            if (_isLoaded && _lastLoadedPath == soundPath)
            {
                return true;
            }

            // The path is recorded before loading, so a failed load still replaces it. Because
            // _isLoaded stays false after a failure, a retry with the same path loads again.
            _lastLoadedPath = soundPath;

            try
            {
                // The awaited dispatcher operation yields the lambda's bool. Without
                // Application.Current the call throws, and the outer catch turns that into false.
                return await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // The previous media is stopped and closed first, and the service counts
                        // as unloaded until MediaOpened fires for the new source.
                        _mediaPlayer.Stop();
                        _mediaPlayer.Close();
                        _isLoaded = false;

                        // Pack URIs go through the resource copy. Any other string must name an
                        // existing file, otherwise the result is false.
                        if (soundPath.StartsWith("pack://"))
                        {
                            return LoadFromResource(soundPath);
                        }
                        else if (File.Exists(soundPath))
                        {
                            return LoadFromFile(soundPath);
                        }
                        return false;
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
                Trace.WriteLine($"[Audio] LoadAsync error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Judges playback from the position alone. It reports false right after Play, before the
        /// position moves, and after any stop that rewinds to zero.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (_isDisposed || _mediaPlayer == null || !_isLoaded)
                    return false;

                // Проверяем реальное состояние
                var duration = _mediaPlayer.NaturalDuration.TimeSpan;
                var position = _mediaPlayer.Position;

                if (duration == TimeSpan.Zero) return false;

                // Считаем, что играет только если есть движение
                return position > TimeSpan.Zero && position < duration;
            }
        }

        /// <summary>
        /// The volume is clamped to 0–1, so 1.3 becomes 1 and -0.2 becomes 0. The event reports the
        /// clamped value. Calls from another thread block until the UI thread has applied the
        /// change.
        /// </summary>
        public void SetVolume(double volume)
        {
            if (_isDisposed || _mediaPlayer == null) return;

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

                if (!string.IsNullOrEmpty(_tempFilePath) && File.Exists(_tempFilePath))
                {
                    try { File.Delete(_tempFilePath); } catch { }
                }

                // The temporary name gets the resource's extension appended, so a resource ending
                // in ".wav" yields a path ending in ".wav".
                _tempFilePath = Path.GetTempFileName() + Path.GetExtension(resourcePath);
                using (var resourceStream = resourceInfo.Stream)
                using (var fileStream = File.Create(_tempFilePath))
                {
                    resourceStream.CopyTo(fileStream);
                }

                // Opening is asynchronous, so true only means Open returned. Success arrives later
                // through MediaOpened, failure through MediaFailed.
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
                // MediaPlayer needs an absolute URI, so a relative path is first resolved against
                // the current directory.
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
            _isLoaded = true;
        }

        public void PlayWithFade(double targetVolume, double fadeInDuration)
        {
            // Returns silently until MediaOpened has fired, so a call made while a load is still
            // pending is lost.
            if (_isDisposed || !_isLoaded) return;

            ExecuteInUIThread(() =>
            {
                try
                {
                    // 1. ВСЕГДА сначала останавливаем и сбрасываем позицию
                    _fadeTimer.Stop();
                    _mediaPlayer.Pause();
                    _mediaPlayer.Stop();
                    _mediaPlayer.Position = TimeSpan.Zero; // ВАЖНО: сбрасываем позицию
                    _isPlayingInternally = false;

                    // 2. Настраиваем нарастание громкости
                    _targetVolume = Math.Max(0, Math.Min(1, targetVolume));
                    // Durations below 0.1 s are raised to 0.1 s, so a zero fade still ramps over
                    // at least two ticks.
                    _fadeDuration = Math.Max(0.1, fadeInDuration);
                    _isFadingIn = true;
                    _mediaPlayer.Volume = 0;

                    // 3. Запускаем воспроизведение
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

        public void StopWithFade(double fadeOutDuration)
        {
            if (_isDisposed || !_isLoaded || !_isPlayingInternally) return;

            ExecuteInUIThread(() =>
            {
                // If a fade-in is still running, changing the target reverses the ramp in place;
                // otherwise the timer is restarted.
                _targetVolume = 0;
                _fadeDuration = Math.Max(0.1, fadeOutDuration);
                _isFadingIn = false;

                // НЕ останавливаем сразу - дадим затухнуть
                if (!_fadeTimer.IsEnabled)
                {
                    _fadeTimer.Start();
                }
            });
        }

        /// <summary>
        /// On the UI thread it stops at once. From another thread the stop is only queued and not
        /// awaited, so it takes effect later.
        /// </summary>
        public void StopImmediate()
        {
            if (_isDisposed) return;

            // Если уже в UI-потоке, выполняем синхронно
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ExecuteStopImmediate();
                return;
            }

            // Выполняем асинхронно, чтобы не блокировать
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Disposal can happen between queuing and running, so the flag is checked again
                // here.
                if (!_isDisposed)
                {
                    ExecuteStopImmediate();
                }
            });
        }

        /// <summary>
        /// Unlike the end of a fade-out, the position is left where it was. A later PlayWithFade
        /// still rewinds to zero.
        /// </summary>
        private void ExecuteStopImmediate()
        {
            _fadeTimer.Stop();

            if (_isLoaded)
            {
                _mediaPlayer.Pause();
                _mediaPlayer.Stop();
                // НЕ сбрасываем позицию при немедленной остановке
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
                // Each tick closes 1/(duration × 20) of the remaining gap, so the ramp slows as it
                // nears the target. Example: from 0 toward 0.8 over 1 s, the first step is 0.04
                // and the next about 0.038. The gap shrinks by 5% per tick and drops below 0.01
                // after about 86 ticks, roughly 4.3 s.
                double currentVol = _mediaPlayer.Volume;

                // ЗАЩИТА ОТ ДЕЛЕНИЯ НА НОЛЬ
                if (_fadeDuration <= 0)
                    _fadeDuration = 0.1; // Устанавливаем минимальную длительность

                // Плавное изменение громкости с защитой
                double step = (_targetVolume - currentVol) / (_fadeDuration * 20);

                // Проверяем достижение цели
                if (Math.Abs(_targetVolume - currentVol) < 0.01)
                {
                    // Within 0.01 of the target the volume snaps to it and the timer stops. Only a
                    // finished fade-out also stops the player and rewinds it.
                    _mediaPlayer.Volume = _targetVolume;
                    _fadeTimer.Stop();

                    // ВАЖНО: Если fade-out закончился - полностью останавливаем
                    if (!_isFadingIn && _targetVolume == 0)
                    {
                        _mediaPlayer.Pause();
                        _mediaPlayer.Stop();
                        _mediaPlayer.Position = TimeSpan.Zero; // СБРАСЫВАЕМ ПОЗИЦИЮ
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
                    // Плавное изменение НЕ до цели
                    double newVolume = Math.Max(0, Math.Min(1, currentVol + step));
                    _mediaPlayer.Volume = newVolume;
                    VolumeChanged?.Invoke(this, newVolume);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Audio] Fade tick error: {ex.Message}");
                _fadeTimer.Stop();
            }
        }

        /// <summary>
        /// The sound is not looped. The service stays loaded, so PlayWithFade can start it again.
        /// </summary>
        private void OnMediaEnded(object sender, EventArgs e)
        {
            if (_isDisposed) return;

            // НЕ ДЕЛАЕМ Rewind и Play!
            // Просто останавливаем и сбрасываем состояние
            _fadeTimer.Stop();
            _mediaPlayer.Volume = 0;
            _mediaPlayer.Position = TimeSpan.Zero;
            _isPlayingInternally = false;

            PlaybackStateChanged?.Invoke(this, false);
        }

        /// <summary>
        /// Clearing _isLoaded blocks playback and lets a LoadAsync with the same path try again.
        /// </summary>
        private void OnMediaFailed(object sender, ExceptionEventArgs e)
        {
            _fadeTimer.Stop();
            _isLoaded = false;
            _isPlayingInternally = false;
            PlaybackStateChanged?.Invoke(this, false);
            Trace.WriteLine($"[Audio] Media Failed: {e.ErrorException?.Message}");
        }

        /// <summary>
        /// When there is no Application or dispatcher, the action is silently dropped. From other
        /// threads it runs synchronously through Invoke.
        /// </summary>
        private void ExecuteInUIThread(Action action)
        {
            if (Application.Current == null || Application.Current.Dispatcher == null)
            {
                return;
            }

            if (Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// The flag is set first so that a queued StopImmediate or a fade tick sees it and does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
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

            // The temporary file is deleted only after the player has been closed on the
            // dispatcher, because that call is synchronous.
            if (!string.IsNullOrEmpty(_tempFilePath) && File.Exists(_tempFilePath))
            {
                try { File.Delete(_tempFilePath); }
                catch (Exception ex) { Trace.WriteLine($"[Audio] Error deleting temp file: {ex.Message}"); }
                _tempFilePath = null;
            }
        }
    }
}
