/*
 * Plays one sound through a WPF MediaPlayer, with timed volume fades and events that report volume
 * and playback state. LoadAsync opens a file path directly, or copies a pack resource into a
 * temporary file first. The player only counts as loaded once MediaOpened fires, and play and fade
 * calls are ignored before that. PlayWithFade restarts the sound from the beginning at volume
 * zero, and a 50 ms DispatcherTimer moves the volume toward a target on each tick. StopWithFade
 * reuses the same timer with a target of zero and stops the player when it gets there. Loading,
 * volume, play, stop and dispose work is routed through the application dispatcher.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Most.WomensDayAnimation.Services
{
    public class AudioService : IDisposable
    {
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// Ticks every 50 ms, i.e. 20 times a second, which is the 20.0 in OnFadeTick's step
        /// formula.
        /// </summary>
        private DispatcherTimer _fadeTimer;
        /// <summary>
        /// Fade state shared by PlayWithFade, StopWithFade and OnFadeTick. A later call overwrites
        /// it, so a fade-out started during a fade-in turns the same timer toward zero.
        /// </summary>
        private double _targetVolume;
        private double _fadeDuration;
        private bool _isFadingIn;
        private bool _isDisposed;
        private string _tempFilePath;
        private string _lastLoadedPath;
        /// <summary>
        /// Set to true only in OnMediaOpened, not when Open is called; it is cleared on reload and
        /// on MediaFailed.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// StopWithFade does nothing while this is false; stops, the end of the media and media
        /// failures clear it.
        /// </summary>
        private bool _isPlayingInternally; // Флаг, что воспроизведение запущено
        public bool IsLoaded => _isLoaded;

        public event EventHandler<double> VolumeChanged;
        public event EventHandler<bool> PlaybackStateChanged;

        /// <summary>
        /// The player starts silent with the timer disabled. The parameterless DispatcherTimer
        /// binds to the dispatcher of the thread running this constructor, and Dispose removes the
        /// handlers again.
        /// </summary>
        public AudioService()
        {
            _mediaPlayer = new MediaPlayer();
            _mediaPlayer.Volume = 0;
            _mediaPlayer.MediaEnded += OnMediaEnded;
            _mediaPlayer.MediaFailed += OnMediaFailed;
            _mediaPlayer.MediaOpened += OnMediaOpened;

            _fadeTimer = new DispatcherTimer();
            _fadeTimer.Interval = TimeSpan.FromMilliseconds(50);
            _fadeTimer.IsEnabled = false;
            _fadeTimer.Tick += OnFadeTick;
        }

        /// <summary>
        /// Returns true at once when the same path is already loaded. Otherwise it closes the
        /// current media and opens the new one on the application dispatcher. A result of true
        /// means Open was called, not that the media is ready, since _isLoaded waits for
        /// MediaOpened.
        /// </summary>
        public async Task<bool> LoadAsync(string soundPath)
        {
            if (_isDisposed)
                return false;

            if (_isLoaded && _lastLoadedPath == soundPath)
                return true;

            // Recorded before the attempt; because _isLoaded is cleared below, a failed load of
            // this path is retried on the next call.
            _lastLoadedPath = soundPath;

            try
            {
                return await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        _mediaPlayer.Stop();
                        _mediaPlayer.Close();
                        _isLoaded = false;

                        // A pack URI is copied out to a temporary file for the player to open; any
                        // other path must exist on disk.
                        if (soundPath.StartsWith("pack://"))
                        {
                            return LoadFromResource(soundPath);
                        }
                        else
                        {
                            return File.Exists(soundPath) && LoadFromFile(soundPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine($"[Audio] Load error: {ex.Message}");
                        return false;
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Audio] LoadAsync error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Judged from the playback position rather than from _isPlayingInternally: it is true only
        /// while the position lies strictly between zero and the natural duration, so the moment
        /// right after Play() still reads false.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (_isDisposed || _mediaPlayer == null || !_isLoaded)
                    return false;

                var totalDuration = _mediaPlayer.NaturalDuration.TimeSpan;
                var currentPosition = _mediaPlayer.Position;

                // Если duration нулевая - не играет
                if (totalDuration == TimeSpan.Zero)
                {
                    return false;
                }

                // Если позиция больше 0 и меньше длительности - играет
                bool hasStarted = currentPosition > TimeSpan.Zero;
                bool notFinished = currentPosition < totalDuration;

                return hasStarted && notFinished;
            }
        }

        /// <summary>
        /// Clamps to the range 0 to 1, e.g. 1.3 becomes 1 and -0.2 becomes 0, then raises
        /// VolumeChanged with the clamped value. From another thread it waits on Dispatcher.Invoke.
        /// A running fade overwrites this value on its next tick.
        /// </summary>
        public void SetVolume(double volume)
        {
            if (_isDisposed || _mediaPlayer == null)
                return;

            ExecuteInUIThread(() =>
            {
                volume = Math.Max(0, Math.Min(1, volume));
                _mediaPlayer.Volume = volume;
                VolumeChanged?.Invoke(this, volume);
            });
        }

        /// <summary>
        /// Deletes the previously tracked temporary file, copies the resource into a new one and
        /// opens it. Only one temporary file is tracked at a time, and Dispose deletes the last
        /// one.
        /// </summary>
        private bool LoadFromResource(string resourcePath)
        {
            try
            {
                var resourceInfo = Application.GetResourceStream(new Uri(resourcePath, UriKind.Absolute));
                if (resourceInfo == null)
                {
                    System.Diagnostics.Trace.WriteLine($"[Audio] Resource not found: {resourcePath}");
                    return false;
                }

                // Удаляем старый временный файл
                if (!string.IsNullOrEmpty(_tempFilePath) && File.Exists(_tempFilePath))
                {
                    try { File.Delete(_tempFilePath); }
                    catch { }
                }

                // Создаём новый временный файл
                _tempFilePath = Path.GetTempFileName() + Path.GetExtension(resourcePath);

                using (var resourceStream = resourceInfo.Stream)
                using (var fileStream = File.Create(_tempFilePath))
                {
                    resourceStream.CopyTo(fileStream);
                }

                // Загружаем в MediaPlayer
                _mediaPlayer.Open(new Uri(_tempFilePath));

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Audio] LoadFromResource error: {ex.Message}");
                return false;
            }
        }

        private bool LoadFromFile(string filePath)
        {
            try
            {
                // GetFullPath makes a relative path absolute, which the Uri constructor without a
                // UriKind needs.
                _mediaPlayer.Open(new Uri(Path.GetFullPath(filePath)));
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Audio] LoadFromFile error: {ex.Message}");
                return false;
            }
        }

        private void OnMediaOpened(object sender, EventArgs e)
        {
            _isLoaded = true;
        }

        /// <summary>
        /// Always restarts from position zero at volume zero, then lets the timer raise the volume
        /// to the clamped target. A duration below 0.1 s is raised to 0.1. The call is ignored
        /// until MediaOpened has set _isLoaded.
        /// </summary>
        public void PlayWithFade(double targetVolume, double fadeInDuration)
        {
            if (_isDisposed || !_isLoaded)
                return;

            ExecuteInUIThread(() =>
            {
                try
                {
                    _fadeTimer.Stop();

                    // ВАЖНО: Сначала пауза, потом стоп и сброс позиции
                    _mediaPlayer.Pause();
                    _mediaPlayer.Stop();
                    _mediaPlayer.Position = TimeSpan.Zero;

                    // Сброс флага перед новым воспроизведением
                    _isPlayingInternally = false;

                    _targetVolume = Math.Max(0, Math.Min(1, targetVolume));
                    _fadeDuration = Math.Max(0.1, fadeInDuration);
                    _isFadingIn = true;
                    _mediaPlayer.Volume = 0;
                    _mediaPlayer.Play();

                    // Устанавливаем флаг ТОЛЬКО после успешного Play()
                    _isPlayingInternally = true;

                    // The timer starts only after Play, so the first tick already sees the player
                    // running at volume zero.
                    _fadeTimer.Start();

                    PlaybackStateChanged?.Invoke(this, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"[Audio] Playback error: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Only retargets the fade; the actual stop happens in OnFadeTick once the volume is within
        /// 0.01 of zero. A timer that is already running from a fade-in is redirected, and
        /// otherwise the timer is started.
        /// </summary>
        public void StopWithFade(double fadeOutDuration)
        {
            if (_isDisposed || !_isLoaded)
                return;

            // Если уже не играет - ничего не делаем
            if (!_isPlayingInternally)
                return;

            ExecuteInUIThread(() =>
            {
                _targetVolume = 0;
                _fadeDuration = Math.Max(0.1, fadeOutDuration);
                _isFadingIn = false;

                if (!_fadeTimer.IsEnabled)
                    _fadeTimer.Start();
            });
        }

        /// <summary>
        /// On the UI thread it stops at once. From any other thread it queues the stop without
        /// waiting and checks disposal again when the stop runs.
        /// </summary>
        public void StopImmediate()
        {
            if (_isDisposed)
                return;

            if (Application.Current.Dispatcher.CheckAccess())
                ExecuteStopImmediate();
            else
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (!_isDisposed)
                        ExecuteStopImmediate();
                });
        }

        /// <summary>
        /// Cancels any fade, mutes the player and reports that playback has stopped, even if
        /// nothing was playing; Pause and Stop are called only when media is loaded.
        /// </summary>
        private void ExecuteStopImmediate()
        {
            _fadeTimer.Stop();

            if (_isLoaded)
            {
                _mediaPlayer.Pause();
                _mediaPlayer.Stop();
            }

            _isPlayingInternally = false;

            _mediaPlayer.Volume = 0;

            PlaybackStateChanged?.Invoke(this, false);
        }

        /// <summary>
        /// Each tick moves the volume by a fixed fraction of the remaining gap, so the change slows
        /// as it nears the target. The gap is divided by duration times 20 ticks: a 2 s fade-in
        /// from 0 to 0.5 first adds 0.5/40 = 0.0125, and each later step is 1/40 of what is left.
        /// Within 0.01 of the target the volume snaps to it and the timer stops.
        /// </summary>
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

                // Guards the division; PlayWithFade and StopWithFade already keep the duration at
                // 0.1 or more.
                if (_fadeDuration <= 0)
                    _fadeDuration = 0.1;

                double volumeStep = (_targetVolume - currentVolume) / (_fadeDuration * 20.0);

                if (Math.Abs(_targetVolume - currentVolume) < 0.01)
                {
                    _mediaPlayer.Volume = _targetVolume;
                    _fadeTimer.Stop();

                    // Если fade out завершён - останавливаем
                    if (!_isFadingIn && _targetVolume == 0)
                    {
                        _mediaPlayer.Pause();
                        _mediaPlayer.Stop();
                        _mediaPlayer.Position = TimeSpan.Zero;
                        _isPlayingInternally = false;
                        PlaybackStateChanged?.Invoke(this, false);
                    }
                    // Если fade in завершён - сбрасываем флаг fadeIn
                    else if (_isFadingIn)
                    {
                        _isFadingIn = false;
                    }

                    VolumeChanged?.Invoke(this, _mediaPlayer.Volume);
                }
                else
                {
                    double newVolume = Math.Max(0, Math.Min(1, currentVolume + volumeStep));
                    _mediaPlayer.Volume = newVolume;
                    VolumeChanged?.Invoke(this, newVolume);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Audio] Fade tick error: {ex.Message}");
                _fadeTimer.Stop();
            }
        }

        /// <summary>
        /// At the natural end the sound is muted and rewound but not replayed; a later PlayWithFade
        /// starts it again.
        /// </summary>
        private void OnMediaEnded(object sender, EventArgs e)
        {
            if (_isDisposed)
                return;

            _fadeTimer.Stop();
            _mediaPlayer.Volume = 0;
            _mediaPlayer.Position = TimeSpan.Zero;
            _isPlayingInternally = false;

            PlaybackStateChanged?.Invoke(this, false);
        }
        /// <summary>
        /// Clears _isLoaded, so play and fade calls are ignored and LoadAsync with the same path
        /// tries again.
        /// </summary>
        private void OnMediaFailed(object sender, ExceptionEventArgs e)
        {
            _fadeTimer.Stop();
            _isLoaded = false;
            _isPlayingInternally = false;
            PlaybackStateChanged?.Invoke(this, false);
            System.Diagnostics.Trace.WriteLine($"[Audio] Media Failed: {e.ErrorException?.Message}");
        }

        /// <summary>
        /// Runs the action inline on the UI thread, or blocks on Dispatcher.Invoke from another
        /// thread; when there is no application or dispatcher the action is dropped.
        /// </summary>
        private void ExecuteInUIThread(Action action)
        {
            if (Application.Current == null || Application.Current.Dispatcher == null)
                return;

            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Sets the flag first so queued work and handlers return early, then detaches and closes
        /// the timer and player on the UI thread. When a dispatcher exists, Invoke waits, so the
        /// player is closed before the temporary file is deleted.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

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

            if (!string.IsNullOrEmpty(_tempFilePath) && File.Exists(_tempFilePath))
            {
                try
                {
                    File.Delete(_tempFilePath);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"[Audio] Error deleting temp file: {ex.Message}");
                }
                _tempFilePath = null;
            }
        }
    }
}
