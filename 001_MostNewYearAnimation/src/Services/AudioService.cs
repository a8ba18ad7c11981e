/*
 * Plays one sound through a WPF MediaPlayer with optional volume fades, and callers may be on any
 * thread. LoadAsync opens a sound: pack resources are first copied to a temporary file, and disk
 * paths are opened directly. LoadSoundAsync opens the path as a URI instead. PlayWithFade,
 * PlayImmediate and StopWithFade do nothing until _isLoaded is set; LoadAsync leaves that to the
 * MediaOpened event, while LoadSoundAsync sets it right after opening. Playback and volume work
 * runs on the application's dispatcher, where a 50 ms timer moves the volume toward a target kept
 * in _targetVolume, _fadeDuration and _isFadingIn. Dispose closes the player and deletes the
 * temporary file.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;

namespace Most.NewYearAnimation.Services
{
    public class AudioService : IDisposable
    {
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// Ticks every 50 ms, which is 20 times a second, on the dispatcher of the thread that
        /// built the service; OnFadeTick's step size depends on that rate.
        /// </summary>
        private DispatcherTimer _fadeTimer;
        /// <summary>
        /// The fade target in 0..1, its duration in seconds (at least 0.1) and its direction are
        /// written by PlayWithFade or StopWithFade and read by OnFadeTick.
        /// </summary>
        private double _targetVolume;
        private double _fadeDuration;
        private bool _isFadingIn;
        private bool _isDisposed;
        /// <summary>
        /// Path of the temporary copy made by LoadFromResource; Dispose deletes the file it names.
        /// </summary>
        private string _tempFilePath;
        /// <summary>
        /// Used together with _isLoaded so that LoadAsync can skip reopening the same path.
        /// </summary>
        private string _lastLoadedPath;
        /// <summary>
        /// Set by MediaOpened or by LoadSoundAsync, and cleared by MediaFailed or a failed
        /// LoadSoundAsync; it gates the play and fade-stop methods.
        /// </summary>
        private bool _isLoaded;

        public bool IsLoaded => _isLoaded;

        public event EventHandler<double> VolumeChanged;
        public event EventHandler<bool> PlaybackStateChanged;

        public AudioService()
        {
            _mediaPlayer = new MediaPlayer();
            _mediaPlayer.MediaEnded += OnMediaEnded;
            _mediaPlayer.MediaFailed += OnMediaFailed;
            _mediaPlayer.MediaOpened += OnMediaOpened;

            _fadeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(50)
            };
            _fadeTimer.Tick += OnFadeTick;
        }

        /// <summary>
        /// Opens soundPath on the dispatcher. True means Open was called, not that the media is
        /// ready, because _isLoaded is set later by MediaOpened. Returns true at once when the same
        /// path has already finished loading. A null path makes StartsWith throw inside the lambda,
        /// which yields false.
        /// </summary>
        public async Task<bool> LoadAsync(string soundPath)
        {
            if (_isDisposed)
                return false;

            if (_isLoaded && _lastLoadedPath == soundPath)
                return true;

            // Recorded before loading, so a later call with this path counts as cached only after
            // MediaOpened has set _isLoaded.
            _lastLoadedPath = soundPath;

            try
            {
                // Awaiting InvokeAsync returns the lambda's bool; the outer catch turns a missing
                // Application or dispatcher, which throws here, into false.
                return await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        if (soundPath.StartsWith("pack://"))
                        {
                            return LoadFromResource(soundPath);
                        }
                        else
                        {
                            // A non-pack path must exist on disk; a missing file returns false
                            // without touching the player.
                            return System.IO.File.Exists(soundPath) && LoadFromFile(soundPath);
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The checks run in order, so the first failing condition becomes the status; only a
        /// loaded player with a source reports its volume and play state.
        /// </summary>
        public string GetStatus()
        {
            if (_isDisposed)
                return "Disposed";

            if (!_isLoaded)
                return "Not loaded";

            if (_mediaPlayer == null)
                return "MediaPlayer is null";

            if (_mediaPlayer.Source == null)
                return "No source";

            return $"Loaded: {_isLoaded}, Playing: {IsPlaying}, Volume: {_mediaPlayer.Volume}";
        }

        /// <summary>
        /// Copies the resource stream to a temporary file and opens that file, so the player gets a
        /// file URI rather than a pack URI. Returns false when the resource is absent or any step
        /// throws.
        /// </summary>
        private bool LoadFromResource(string resourcePath)
        {
            try
            {
                var resourceUri = new Uri(resourcePath, UriKind.Absolute);
                var streamInfo = System.Windows.Application.GetResourceStream(resourceUri);

                if (streamInfo == null)
                {
                    System.Diagnostics.Trace.WriteLine($"[Audio] Resource not found: {resourcePath}");
                    return false;
                }

                // Создаем временный файл из ресурса
                _tempFilePath = System.IO.Path.GetTempFileName() + System.IO.Path.GetExtension(resourcePath);

                // Both streams are closed before Open, so the file is complete and no longer held
                // by this writer.
                using (var stream = streamInfo.Stream)
                using (var fileStream = System.IO.File.Create(_tempFilePath))
                {
                    stream.CopyTo(fileStream);
                }

                // Загружаем из временного файла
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
                // GetFullPath turns a relative path into an absolute one, which Uri(string)
                // requires.
                _mediaPlayer.Open(new Uri(System.IO.Path.GetFullPath(filePath)));
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Audio] LoadFromFile error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Opens the path as a URI without copying it or checking that it exists, and marks the
        /// sound loaded as soon as Open returns. The UI work runs synchronously through
        /// Dispatcher.Invoke from a pool thread. After a 100 ms wait the result is _isLoaded, which
        /// MediaFailed may have cleared in the meantime.
        /// </summary>
        public async Task<bool> LoadSoundAsync(string soundPath)
        {
            if (_isDisposed)
                return false;

            try
            {
                // Выполняем загрузку в фоновом потоке, но работаем с MediaPlayer в UI потоке
                await Task.Run(() =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // Пробуем разные варианты загрузки
                            Uri soundUri;

                            if (soundPath.StartsWith("pack://"))
                            {
                                soundUri = new Uri(soundPath, UriKind.Absolute);
                            }
                            else if (soundPath.StartsWith("/"))
                            {
                                soundUri = new Uri(soundPath, UriKind.Relative);
                            }
                            else
                            {
                                soundUri = new Uri(soundPath, UriKind.RelativeOrAbsolute);
                            }

                            _mediaPlayer.Open(soundUri);
                            _isLoaded = true;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine($"[Audio] Error opening sound: {ex.Message}");
                            _isLoaded = false;
                        }
                    });
                });

                // Ждем немного чтобы MediaPlayer успел открыть файл
                await Task.Delay(100);
                return _isLoaded;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Audio] LoadSoundAsync error: {ex.Message}");
                return false;
            }
        }

        private void OnMediaOpened(object sender, EventArgs e)
        {
            _isLoaded = true;
        }

        /// <summary>
        /// Restarts the sound at volume 0 and lets the fade timer raise it. For example, a
        /// targetVolume of 1.4 is clamped to 1.0, and a fadeInDuration of 0 becomes 0.1 s, which
        /// keeps the divisor in OnFadeTick at 2 or more.
        /// </summary>
        public void PlayWithFade(double targetVolume, double fadeInDuration)
        {
            if (_isDisposed || !_isLoaded)
                return;

            ExecuteInUIThread(() =>
            {
                try
                {
                    // Stopping and rewinding first makes a repeated call restart the sound rather
                    // than continue it.
                    _mediaPlayer.Stop();
                    _mediaPlayer.Position = TimeSpan.Zero;

                    _targetVolume = Math.Max(0, Math.Min(1.0, targetVolume));
                    _fadeDuration = Math.Max(0.1, fadeInDuration);
                    _isFadingIn = true;

                    _mediaPlayer.Volume = 0;
                    _mediaPlayer.Play();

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
        /// Cancels any fade and plays at once at the clamped volume; unlike PlayWithFade, it leaves
        /// Position unchanged.
        /// </summary>
        public void PlayImmediate(double volume)
        {
            if (_isDisposed || !_isLoaded)
                return;

            ExecuteInUIThread(() =>
            {
                try
                {
                    _fadeTimer.Stop();
                    _mediaPlayer.Volume = Math.Max(0, Math.Min(1.0, volume));
                    _mediaPlayer.Play();
                    PlaybackStateChanged?.Invoke(this, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"[Audio] Immediate playback error: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Only sets a zero target and starts the timer; OnFadeTick stops and rewinds the player
        /// once the volume reaches zero.
        /// </summary>
        public void StopWithFade(double fadeOutDuration)
        {
            if (_isDisposed || !_isLoaded)
                return;

            ExecuteInUIThread(() =>
            {
                _targetVolume = 0;
                _fadeDuration = Math.Max(0.1, fadeOutDuration);
                _isFadingIn = false;

                _fadeTimer.Start();
            });
        }

        /// <summary>
        /// Does not stop the fade timer, so a running fade continues from this level on its next
        /// tick.
        /// </summary>
        public void SetVolume(double volume)
        {
            if (_isDisposed)
                return;

            ExecuteInUIThread(() =>
            {
                volume = Math.Max(0, Math.Min(1.0, volume));
                _mediaPlayer.Volume = volume;
                VolumeChanged?.Invoke(this, volume);
            });
        }

        /// <summary>
        /// On the UI thread the stop runs synchronously. Elsewhere it is queued and the method
        /// returns without waiting, unlike the methods that use ExecuteInUIThread's blocking
        /// Invoke.
        /// </summary>
        public void StopImmediate()
        {
            if (_isDisposed)
                return;

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                ExecuteStopImmediate();
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Checked again because Dispose may run before the queued work does.
                    if (!_isDisposed)
                    {
                        ExecuteStopImmediate();
                    }
                });
            }
        }

        private void ExecuteStopImmediate()
        {
            if (_isDisposed)
                return;

            _fadeTimer.Stop();
            _mediaPlayer.Stop();
            // The volume is left at 0, the same level PlayWithFade starts from.
            _mediaPlayer.Volume = 0;
            PlaybackStateChanged?.Invoke(this, false);
        }

        public double GetVolume()
        {
            // After Dispose the player may already be null, so the field is not read.
            return !_isDisposed ? _mediaPlayer.Volume : 0;
        }

        /// <summary>
        /// True only while Position lies strictly inside the media's duration, so a sound at
        /// position zero reads as not playing.
        /// </summary>
        public bool IsPlaying => !_isDisposed && _isLoaded && _mediaPlayer.Position > TimeSpan.Zero &&
                                 _mediaPlayer.Position < _mediaPlayer.NaturalDuration.TimeSpan;

        /// <summary>
        /// Each tick moves the volume by a fixed fraction of the remaining gap, 1 / (seconds × 20).
        /// Fading in from 0 to 0.8 over 2 s first steps by 0.8 / 40 = 0.02, then by (0.8 − 0.02) /
        /// 40 = 0.0195, and the steps keep shrinking as the gap closes. Once the gap is under 0.01,
        /// the volume snaps to the target and the timer stops.
        /// </summary>
        private void OnFadeTick(object sender, EventArgs e)
        {
            if (_isDisposed)
                return;

            try
            {
                double currentVolume = _mediaPlayer.Volume;
                double stepSize = (_targetVolume - currentVolume) / (_fadeDuration * 20);

                if (Math.Abs(_targetVolume - currentVolume) < 0.01)
                {
                    _mediaPlayer.Volume = _targetVolume;
                    _fadeTimer.Stop();

                    // Only a fade-out ends playback; a finished fade-in keeps playing at the
                    // target level.
                    if (!_isFadingIn && _targetVolume == 0)
                    {
                        _mediaPlayer.Stop();
                        _mediaPlayer.Position = TimeSpan.Zero;
                        PlaybackStateChanged?.Invoke(this, false);
                    }

                    VolumeChanged?.Invoke(this, _mediaPlayer.Volume);
                }
                else
                {
                    // The clamp keeps a step inside the 0..1 volume range.
                    _mediaPlayer.Volume = Math.Max(0, Math.Min(1.0, currentVolume + stepSize));
                    VolumeChanged?.Invoke(this, _mediaPlayer.Volume);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Audio] Fade tick error: {ex.Message}");
                // Any error stops the timer, leaving the volume where it is.
                _fadeTimer.Stop();
            }
        }

        /// <summary>
        /// Cancels any fade and zeroes the volume; Position is not reset here.
        /// </summary>
        private void OnMediaEnded(object sender, EventArgs e)
        {
            if (_isDisposed)
                return;

            _fadeTimer.Stop();
            _mediaPlayer.Volume = 0;
            PlaybackStateChanged?.Invoke(this, false);
        }

        /// <summary>
        /// Clearing _isLoaded turns the play methods and StopWithFade into no-ops until a later
        /// load sets it again.
        /// </summary>
        private void OnMediaFailed(object sender, ExceptionEventArgs e)
        {
            _fadeTimer.Stop();
            _isLoaded = false;
            PlaybackStateChanged?.Invoke(this, false);
        }

        /// <summary>
        /// Runs the action inline on the UI thread, or otherwise through the blocking
        /// Dispatcher.Invoke, so callers wait for it. Without an Application or a dispatcher the
        /// action is skipped silently.
        /// </summary>
        private void ExecuteInUIThread(Action action)
        {
            if (System.Windows.Application.Current == null ||
                System.Windows.Application.Current.Dispatcher == null)
                return;

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(action);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // Set first, so fade ticks and queued stops that arrive later return early.
            _isDisposed = true;

            // Останавливаем таймер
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

                    // Останавливаем воспроизведение
                    _mediaPlayer.Stop();

                    // Закрываем файл
                    _mediaPlayer.Close();

                    _mediaPlayer = null;
                }
            });

            // Удаляем временный файл
            if (!string.IsNullOrEmpty(_tempFilePath) && System.IO.File.Exists(_tempFilePath))
            {
                try
                {
                    System.IO.File.Delete(_tempFilePath);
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
