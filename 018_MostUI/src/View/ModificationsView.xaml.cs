/*
 * Shows one modification item with its details and an inline video preview. The Model setter moves
 * the ContainerChanged subscription from the old model to the new one and routes it to
 * OnModelUpdated, which raises ModelUpdated, rebuilds the selected-mods short list and refreshes
 * conflict states. State, Metrics, CorruptedModification and IsProlonged are stored on the Status
 * child. Clicking the movie area downloads the item's video into the cache, showing a progress
 * ring; a second click cancels the download. InitVideo then plays an opener clip first if one
 * exists on disk, and switches to the real video in Player_MediaEnded. While playing, a polling
 * loop keeps the timeline slider in step unless the user is pressing or dragging it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DataTransferEventArgs = System.Windows.Data.DataTransferEventArgs;
using DragCompletedEventArgs = System.Windows.Controls.Primitives.DragCompletedEventArgs;
using DragCompletedEventHandler = System.Windows.Controls.Primitives.DragCompletedEventHandler;
using DragStartedEventArgs = System.Windows.Controls.Primitives.DragStartedEventArgs;
using DragStartedEventHandler = System.Windows.Controls.Primitives.DragStartedEventHandler;
using Duration = System.Windows.Duration;
using ExceptionRoutedEventArgs = System.Windows.ExceptionRoutedEventArgs;
using FrameworkElement = System.Windows.FrameworkElement;
using Grid = System.Windows.Controls.Grid;
using Hyperlink = System.Windows.Documents.Hyperlink;
using Image = System.Windows.Controls.Image;
using Logger = Talritra.Logger;
using MediaElement = System.Windows.Controls.MediaElement;
using MediaState = System.Windows.Controls.MediaState;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = Talritra.Factory.Path;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using RequestNavigateEventArgs = System.Windows.Navigation.RequestNavigateEventArgs;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using RoutedPropertyChangedEventArgs = System.Windows.RoutedPropertyChangedEventArgs<double>;
using Slider = System.Windows.Controls.Slider;
using Storage = Most.Configuration.Storage;
using SymbolIcon = Wpf.Ui.Controls.SymbolIcon;
using SymbolRegular = Wpf.Ui.Controls.SymbolRegular;
using TransitionAnimationProvider = Wpf.Ui.Animations.TransitionAnimationProvider;
using UIElement = System.Windows.UIElement;
using UserControl = System.Windows.Controls.UserControl;
using Video = Talritra.Factory.Video;
using Visibility = System.Windows.Visibility;

namespace Most.UI.View
{
    /// <summary> Представление выбора одной модификации. </summary>
    public partial class ModificationsView : UserControl
    {
        /// <summary>
        /// Non-null only while OnMovieClick is awaiting a download, so it doubles as the "download
        /// running" flag. A click, PauseVideo or CloseVideo cancels it, and Player_MouseLeave uses
        /// its token for its delay.
        /// </summary>
        private CancellationTokenSource _downloadToken;
        /// <summary>
        /// Set while RunUpdateVideoLoop runs and reset to null when the loop exits, so only one
        /// loop runs at a time.
        /// </summary>
        private CancellationTokenSource _sliderUpdaterToken;
        /// <summary>
        /// Last whole percent written to progressText, so the text changes only when the integer
        /// part changes: 41.2 and then 41.9 both leave "41%".
        /// </summary>
        private int _downloadProgress;
        /// <summary>
        /// Volatile flags read by the slider loop; while either is set the loop does not overwrite
        /// the slider value under the user's pointer.
        /// </summary>
        private volatile bool _isTimelineChanging;
        private volatile bool _isTimelineDragging;
        /// <summary>
        /// True while Player_MouseLeave is waiting to fade out; Player_MouseEnter clears it so the
        /// pending fade is skipped.
        /// </summary>
        private bool _isMouseLeaving;
        /// <summary>
        /// One-shot flag: UpdateSelectedModsList skips one rebuild and clears it.
        /// </summary>
        private bool _preventSelectedModsListUpdate;

        /// <summary>
        /// True while the opener clip plays ahead of ActualVideo; during that time toggling is
        /// ignored and the controls stay hidden.
        /// </summary>
        private bool IsOpenerNowPlaying;
        /// <summary>
        /// Path of the downloaded video waiting behind the opener; it is set only when the opener
        /// is used.
        /// </summary>
        private string ActualVideo;
        private string OpenerVideoPath => Path.Normalize(Storage.Raw.Storage.Cache.Shared.Video.OpenerVideoPath);
        /// <summary>
        /// Checked on every read, so an opener file added or removed on disk takes effect on the
        /// next InitVideo.
        /// </summary>
        private bool IsOpenerReady => File.Exists(OpenerVideoPath);

        public UI.Handlers.Modifications.ModificationsHandlers Handler;

        public Engine.Model.Modifications Model
        {
            get => model;
            // Acts only on a real change. The old model is unsubscribed before the swap so its
            // ContainerChanged stops reaching this view. Status gets the new client before
            // ModelChanged is raised, and OnModelUpdated then runs once immediately. A null value
            // is allowed and leaves Client null.
            set
            {
                if (model != value)
                {
                    Unsubscribe(model);
                    model = value;
                    Status.Play.Model = value?.Client;
                    Subscribe(model);
                    ModelChanged?.Invoke(this, value);
                    OnModelUpdated();
                }
            }
        }

        private Engine.Model.Modifications model;

        private void Subscribe(Engine.Model.Modifications model)
        {
            if (model is not null)
            {
                model.ContainerChanged += OnModelUpdated;
            }
        }

        private void Unsubscribe(Engine.Model.Modifications model)
        {
            if (model is not null)
            {
                model.ContainerChanged -= OnModelUpdated;
            }
        }

        /// <summary> Событие на смену модели. </summary>
        public event EventHandler<Engine.Model.Modifications> ModelChanged;
        public event EventHandler<Engine.Model.Modifications> ModelUpdated;
        public ViewModel.ModificationsItemViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // When one view model replaces another, the incoming item's IsChecked becomes the
                // skip flag, so the next UpdateSelectedModsList does not rebuild the list. This
                // runs even when the value equals the current one.
                if (viewModel != null && value != null)
                {
                    _preventSelectedModsListUpdate = value.IsChecked;
                }

                if (viewModel != value)
                {
                    // The view collapses itself when it has no view model and scrolls the group
                    // panel back to the top for each new item.
                    DataContext = viewModel = value;
                    Visibility = viewModel is null ? Visibility.Collapsed : Visibility.Visible;
                    GroupPanel.ScrollViewerPanel.ScrollToHome();
                }
            }
        }

        public ViewModel.SelectedModificationsShortListViewModel SelectedModsListViewModel { get; set; } =
            new ViewModel.SelectedModificationsShortListViewModel();

        private ViewModel.ModificationsItemViewModel viewModel;
        /// <summary>
        /// Null when no model is set.
        /// </summary>
        public Engine.Model.Client Client => model?.Client;

        /// <summary> Состояние текущей модификации. </summary>
        public Background.Modifications.States State
        {
            get => Status.State;
            set => Status.State = value;
        }

        /// <summary> Событие смены состояния. </summary>
        public event EventHandler<Background.Modifications.States> StateChanged
        {
            add => Status.StateChanged += value;
            remove => Status.StateChanged -= value;
        }

        /// <summary>
        /// Metrics and its event delegate straight to Status, as do State, CorruptedModification
        /// and IsProlonged; handlers are added to Status's events, not to this view.
        /// </summary>
        public Modification.Install.Model Metrics
        {
            get => Status.Metrics;
            set => Status.Metrics = value;
        }

        public event EventHandler<Modification.Install.Model> MetricsChanged
        {
            add => Status.MetricsChanged += value;
            remove => Status.MetricsChanged -= value;
        }

        /// <summary> Название ошибочно установленной модификации. </summary>
        public string CorruptedModification
        {
            get => Status.CorruptedModification;
            set => Status.CorruptedModification = value;
        }

        public event EventHandler<string> CorruptedModificationChanged
        {
            add => Status.CorruptedModificationChanged += value;
            remove => Status.CorruptedModificationChanged -= value;
        }

        /// <summary>
        /// Counts as read-only when no model is set.
        /// </summary>
        public bool IsReadOnly => Model?.IsReadOnly ?? true;

        public bool IsFrozen
        {
            // Frozen is the inverse of GroupPanel.IsEnabled, so freezing disables the whole group
            // panel.
            get => !GroupPanel.IsEnabled;
            set => GroupPanel.IsEnabled = !value;
        }

        public bool IsProlonged
        {
            get => Status.IsProlonged;
            set => Status.IsProlonged = value;
        }
        public event EventHandler<bool> IsProlongedChanged
        {
            add => Status.IsProlongedChanged += value;
            remove => Status.IsProlongedChanged -= value;
        }

        public Game.Model.Raw.MediaPlayer PlayerModel { get; }

        /// <summary>
        /// playerModel is dereferenced at once, so it must not be null; its stored volume is
        /// applied to the player and the volume icon.
        /// </summary>
        public ModificationsView(Game.Model.Raw.MediaPlayer playerModel)
        {
            InitializeComponent();

            PlayerModel = playerModel;
            mPlayer.Volume = PlayerModel.Volume;
            UpdateVolumeIcon(PlayerModel.Volume);
        }

        /// <summary>
        /// Runs from the Model setter and on every ContainerChanged of the current model.
        /// </summary>
        public void OnModelUpdated()
        {
            ModelUpdated?.Invoke(this, Model);
            UpdateSelectedModsList();
            ViewModel?.RefreshConflictStates();
        }


        /// <summary>
        /// Checks in order: a download in progress is cancelled; a loaded video is toggled;
        /// otherwise, if the clicked item has a movie, it is downloaded and played.
        /// </summary>
        private async void OnMovieClick(object sender, MouseButtonEventArgs e)
        {
            if (_downloadToken != null)
            {
                _downloadToken.Cancel();
                return;
            }

            if (IsPlaying || IsPaused)
            {
                TogglePlayVideo();
                return;
            }

            if (_downloadToken != null)
            {
                return;
            }

            // The item comes from the sender's DataContext, not from the ViewModel property.
            var viewModel = (sender as FrameworkElement)?.DataContext as ViewModel.ModificationsItemViewModel;
            var item = viewModel?.Selected;
            string path = null;

            if (item is { HasMovie: true })
            {
                // The movie button is swapped for the progress ring until the download ends.
                progressArea.Visibility = Visibility.Visible;
                movieButton.Visibility = Visibility.Collapsed;

                // The using disposes the source once the await completes; the field is cleared
                // after it, so a later click starts a fresh download.
                using (_downloadToken = new CancellationTokenSource())
                {
                    progressRing.IsIndeterminate = false;

                    try
                    {
                        Storage.Raw.Storage.Cache.Videos.Init();
                        path = await Video.GetVideoAsync(item.Movie,
                            Storage.Raw.Storage.Cache.Videos.Path,
                            new Progress<double>(OnDownloadProgressChanged),
                            _downloadToken.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Ignore
                    }
                    catch (Exception exception)
                    {
                        Logger.Log(new UI.Helpers.CannotOpenUrl(item.Movie, exception));
                    }
                }

                _downloadToken = null;

                progressArea.Visibility = Visibility.Collapsed;
                movieButton.Visibility = Visibility.Visible;

                // Runs whether or not the download succeeded, so the settings page recomputes its
                // video cache info.
                RefreshSettings();
                if (path != null)
                {
                    InitVideo(path);
                }

                ResetDownloadProgress();
            }
        }

        private void RefreshSettings()
        {
            // The Information view's DataContext is cast with as to the information view model,
            // whose cached video info is then invalidated.
            var context = Context.SettingsContext;
            var informationVM = context.InformationView.DataContext as ViewModel.Settings.InformationViewModel;
            informationVM.InvalidateVideoCacheInfo();
        }

        /// <summary>
        /// Fires when a binding updates the image panel, that is, when the shown item changes. The
        /// movie button is shown only if the new item has a movie, and any open video is closed.
        /// </summary>
        private void ImagePanel_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            var viewModel = (sender as FrameworkElement)?.DataContext as ViewModel.ModificationsItemViewModel;
            var item = viewModel?.Selected;

            if (item is { HasMovie: true })
            {
                movieButton.Visibility = Visibility.Visible;
                progressArea.Visibility = Visibility.Collapsed;
            }
            else
            {
                progressArea.Visibility = Visibility.Collapsed;
                movieButton.Visibility = Visibility.Collapsed;
            }
            CloseVideo();
        }

        private void VolumeButton_Click(object sender, RoutedEventArgs e)
        {
            volumeFlyout.IsOpen = true;
        }

        private void Player_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Slider range is in milliseconds, the same unit the update loop and
            // OnTimelineValueChanged use.
            timelineSlider.Maximum = mPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;
        }

        private void Player_MediaEnded(object sender, RoutedEventArgs e)
        {
            // When the opener ends, the source switches to the queued video. The controls were
            // hidden during the opener, so they reappear if the pointer is already over the
            // player.
            if (IsOpenerNowPlaying)
            {
                if (mPlayer.IsMouseOver)
                {
                    playerControls.Opacity = 1.0;
                }

                IsOpenerNowPlaying = false;
                mPlayer.Source = new System.Uri(ActualVideo);
                PlayVideo();
            }
            else
            {
                CloseVideo();
            }
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs e)
        {
            if (PlayerModel != null)
            {
                // The volume is saved to PlayerModel; the icon follows the new value.
                PlayerModel.Volume = e.NewValue;
                UpdateVolumeIcon(e.NewValue);
            }
        }

        private void PlayVideoButton_Click(object sender, RoutedEventArgs e)
        {
            TogglePlayVideo();
        }

        private void Player_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TogglePlayVideo();
        }

        /// <summary>
        /// Reacts only to clicks on the slider itself. The changing flag pauses the loop, and
        /// Task.Yield lets the slider move its value to the click point before the seek reads it.
        /// If a drag started meanwhile, DragCompleted performs the seek instead.
        /// </summary>
        private async void TimelineSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source != timelineSlider)
            {
                return;
            }

            _isTimelineChanging = true;

            try
            {
                await Task.Yield();

                if (_isTimelineDragging is false)
                {
                    OnTimelineValueChanged();
                }
            }
            catch
            {
                /*NOP*/
            }

            _isTimelineChanging = false;
        }

        private void TimelineSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            _isTimelineDragging = true;
        }

        /// <summary>
        /// The seek happens once, at the end of the drag, and only then does the loop resume
        /// updating the value.
        /// </summary>
        private void TimelineSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            OnTimelineValueChanged();
            _isTimelineDragging = false;
        }

        private void Player_MouseEnter(object sender, MouseEventArgs e)
        {
            // Controls stay hidden while the opener plays.
            if (IsOpenerNowPlaying)
            {
                playerControls.Opacity = 0.0;
            }
            else
            {
                _isMouseLeaving = false;

                // Fully transparent controls fade in with a slide over 500 ms; partly faded ones
                // jump straight to full opacity.
                if (Math.Abs(playerControls.Opacity) < double.Epsilon)
                {
                    TransitionAnimationProvider.ApplyTransition(
                        playerControls,
                        Wpf.Ui.Animations.Transition.FadeInWithSlide,
                        500);
                }
                else
                {
                    playerControls.Opacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Waits one second and fades the controls out over 500 ms only if the pointer has not
        /// returned. A repeat leave while already waiting is ignored. Cancelling the download token
        /// ends the wait early and hides the controls at once.
        /// </summary>
        private async void Player_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsOpenerNowPlaying)
            {
                if (_isMouseLeaving)
                {
                    return;
                }

                _isMouseLeaving = true;

                try
                {
                    var grid = (Grid)sender;
                    await Task.Delay(1000, _downloadToken?.Token ?? CancellationToken.None);
                    if (!grid.IsMouseOver && _isMouseLeaving)
                    {
                        var animation = new System.Windows.Media.Animation.DoubleAnimation
                        {
                            Duration = TimeSpan.FromMilliseconds(500),
                            DecelerationRatio = 0.70,
                            From = 1.0,
                            To = 0.0,
                        };

                        playerControls.BeginAnimation(OpacityProperty, animation);
                    }
                }
                catch (OperationCanceledException)
                {
                    playerControls.Opacity = 0.0;
                }

                _isMouseLeaving = false;
            }
            else
            {
                playerControls.Opacity = 0.0;
            }
        }

        /// <summary>
        /// Playing and paused are read from the play button's icon, not from the player; both are
        /// false once Source is null or the player is closed.
        /// </summary>
        private bool IsPlaying => mPlayer.Source != null
                                  && mPlayer.LoadedBehavior != MediaState.Close
                                  && playButtonIcon.Symbol == SymbolRegular.Pause24;

        private bool IsPaused => mPlayer.Source != null
                                 && mPlayer.LoadedBehavior != MediaState.Close
                                 && playButtonIcon.Symbol == SymbolRegular.Play24;

        private void ResetDownloadProgress()
        {
            progressRing.IsIndeterminate = false;
            // Leaves the ring full and the percentage text empty.
            progressRing.Progress = 100.0;
            progressText.Text = string.Empty;
        }

        /// <summary>
        /// The Progress instance is created in OnMovieClick on the UI thread, so reports arrive
        /// there. Values are treated as percent 0–100, matching the reset to 100.
        /// </summary>
        private void OnDownloadProgressChanged(double progress)
        {
            progressRing.IsIndeterminate = false;
            progressRing.Progress = progress;

            var value = (int)progress;
            if (_downloadProgress != value)
            {
                _downloadProgress = value;
                progressText.Text = $"{value}%";
            }
        }

        /// <summary>
        /// Starts at most once. Every 100 ms it copies the player position to the slider unless the
        /// user holds it. Any exception, including cancellation, ends it quietly, and clearing the
        /// field lets a later PlayVideo start a new loop.
        /// </summary>
        private async void RunUpdateVideoLoop()
        {
            if (_sliderUpdaterToken != null)
            {
                return;
            }

            using (_sliderUpdaterToken = new CancellationTokenSource())
            {
                try
                {
                    while (true)
                    {
                        if (!_isTimelineChanging && !_isTimelineDragging)
                        {
                            timelineSlider.Value = mPlayer.Position.TotalMilliseconds;
                        }

                        await Task.Delay(100, _sliderUpdaterToken.Token);
                    }
                }
                catch
                {
                    // Ignore - Cancelled
                }
            }

            _sliderUpdaterToken = null;
        }

        /// <summary>
        /// Swaps the image for the player with its controls hidden. If the opener file exists it
        /// plays first and the real path is kept in ActualVideo.
        /// </summary>
        private void InitVideo(string path)
        {
            mPlayerGrid.Visibility = Visibility.Visible;
            ImagePanel.Visibility = Visibility.Collapsed;
            playerControls.Opacity = 0.0;

            if (IsOpenerReady)
            {
                IsOpenerNowPlaying = true;
                ActualVideo = path;
                mPlayer.Source = new System.Uri(OpenerVideoPath);
            }
            else
            {
                mPlayer.Source = new System.Uri(path);
            }

            PlayVideo();
        }

        private void PlayVideo()
        {
            // The Pause icon is what marks the video as playing for IsPlaying.
            playButtonIcon.Symbol = SymbolRegular.Pause24;
            mPlayer.Play();
            RunUpdateVideoLoop();
        }

        private void PauseVideo()
        {
            // Pausing also cancels any running download.
            _downloadToken?.Cancel();
            mPlayer.Pause();
            playButtonIcon.Symbol = SymbolRegular.Play24;
        }

        private void TogglePlayVideo()
        {
            if (IsOpenerNowPlaying)
            {
                return;
            }

            if (IsPlaying)
            {
                PauseVideo();
            }
            else
            {
                PlayVideo();
            }
        }

        /// <summary>
        /// Clears the queued video and cancels any download. The player is torn down only if it is
        /// visible; setting Source to null makes IsPlaying and IsPaused false.
        /// </summary>
        private void CloseVideo()
        {
            ActualVideo = null;
            playerControls.Opacity = 0.0;
            _downloadToken?.Cancel();

            if (mPlayerGrid.Visibility == Visibility.Visible)
            {
                mPlayer.Close();
                mPlayer.Source = null;
                mPlayerGrid.Visibility = Visibility.Collapsed;
                ImagePanel.Visibility = Visibility.Visible;
            }
        }

        private void OnTimelineValueChanged()
        {
            // The cast drops fractional milliseconds: 1234.7 seeks to 1234 ms.
            mPlayer.Position = TimeSpan.FromMilliseconds((int)timelineSlider.Value);
        }

        /// <summary>
        /// Picks the icon by level: 0.3 gives Speaker1, 0.0 gives Speaker0, and 0.5 or more gives
        /// Speaker2. The icon is assigned only when it differs.
        /// </summary>
        private void UpdateVolumeIcon(double volume)
        {
            var symbol = SymbolRegular.Speaker224;

            if (volume < 0.50)
            {
                symbol = SymbolRegular.Speaker124;
            }

            if (Math.Abs(volume) < double.Epsilon)
            {
                symbol = SymbolRegular.Speaker024;
            }

            if (volumeButtonIcon.Symbol != symbol)
            {
                volumeButtonIcon.Symbol = symbol;
            }
        }

        /// <summary>
        /// Opens the item's Url through the shell; failures are logged, not thrown.
        /// </summary>
        private void OnUrlClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (sender as FrameworkElement)?.DataContext as ViewModel.ModificationsItemViewModel;
            var item = viewModel?.Selected;

            if (item is { HasUrl: true })
            {
                try
                {
                    Process.Start(new ProcessStartInfo(item.Url) { UseShellExecute = true });
                }
                catch (Exception exception)
                {
                    Logger.Log(new UI.Helpers.CannotOpenUrl(item.Url, exception));
                }
            }
        }

        /// <summary>
        /// Handled is set only after a successful launch.
        /// </summary>
        private void OnHyperlinkClick(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Logger.Log(new UI.Helpers.CannotOpenUrl(e.Uri.AbsoluteUri, ex));
            }
        }

        /// <summary>
        /// Consumes the one-shot flag set by the ViewModel setter instead of rebuilding the list.
        /// </summary>
        private void UpdateSelectedModsList()
        {
            if (_preventSelectedModsListUpdate)
            {
                _preventSelectedModsListUpdate = false;
                return;
            }

            SelectedModsListViewModel.UpdateList();
        }

        private void mPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Logs the opener path while the opener plays, otherwise ActualVideo.
            var videoPath = IsOpenerReady && IsOpenerNowPlaying ? OpenerVideoPath : ActualVideo;
            var message = $"Ошибка при открытии видео {videoPath}";
            Logger.Log(message, e.ErrorException);
        }
    }
}
