/*
 * A theme debug window that stores its own placement in the configuration service's Current
 * object. The constructor builds a view model over the same service, restores position, size,
 * opacity and topmost state from Current, and then subscribes to move, resize, key and closing
 * events. Each of those events, and the hide paths through the hide button, Escape and closing,
 * write the window's geometry back to Current and run the view model's save command. A user close
 * only hides the window, while ShutdownWindow detaches the handlers first so that its final Close
 * really closes it.
 */
using Most.UI.Model;
using Most.UI.Services;
using Most.UI.ViewModel.Debug;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Most.UI.View.Debug
{
    /// <summary>
    /// Окно отладки темы
    /// </summary>
    public partial class ThemeDebugWindow : Window
    {
        private readonly ThemeDebugViewModel _viewModel;
        private readonly IThemeConfigurationService _configService;
        /// <summary>
        /// Guards ShutdownWindow so a second call does nothing; nothing resets it once it is set.
        /// </summary>
        private bool _isClosing = false;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ThemeDebugWindow(IThemeConfigurationService configService)
        {
            InitializeComponent();

            _configService = configService;

            _viewModel = new ThemeDebugViewModel(configService);
            DataContext = _viewModel;

            // Загружаем позицию окна из конфигурации
            LoadWindowPosition();

            // Обработчики событий
            this.Closing += OnClosing;
            // These events fire repeatedly during a drag or resize, so every step writes to
            // Current and runs the save command.
            this.LocationChanged += OnLocationChanged;
            this.SizeChanged += OnSizeChanged;
            this.PreviewKeyDown += OnPreviewKeyDown;

            // Keeps the window's Opacity in step with the view model's WindowOpacity; other
            // property changes are ignored.
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        /// <summary>
        /// Обработка изменения свойств ViewModel
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_viewModel.WindowOpacity))
            {
                this.Opacity = _viewModel.WindowOpacity;
            }
        }

        /// <summary>
        /// Перетаскивание окна
        /// </summary>
        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held, so presses of other buttons are
            // skipped.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Нажатие кнопки скрытия окна
        /// </summary>
        private void HideWindowButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            SaveWindowPosition();
        }

        /// <summary>
        /// Загружает позицию окна из конфигурации
        /// </summary>
        private void LoadWindowPosition()
        {
            // Each stored value is applied only inside its range, so zero or out-of-range values
            // keep the sizes declared in XAML. For example, a stored width of 250 fails the check
            // against 300 and is ignored, and a stored Left of exactly 0 is also rejected.
            var status = _configService.Current;

            // Позиция
            if (status.DebugWindowLeft > 0 &&
                status.DebugWindowLeft < SystemParameters.VirtualScreenWidth)
            {
                this.Left = status.DebugWindowLeft;
            }

            if (status.DebugWindowTop > 0 &&
                status.DebugWindowTop < SystemParameters.VirtualScreenHeight)
            {
                this.Top = status.DebugWindowTop;
            }

            // Размер
            if (status.DebugWindowWidth > 300 &&
                status.DebugWindowWidth < SystemParameters.VirtualScreenWidth)
            {
                this.Width = status.DebugWindowWidth;
            }

            if (status.DebugWindowHeight > 400 &&
                status.DebugWindowHeight < SystemParameters.VirtualScreenHeight)
            {
                this.Height = status.DebugWindowHeight;
            }

            // Прозрачность
            if (status.DebugWindowOpacity > 0.1 && status.DebugWindowOpacity <= 1.0)
            {
                this.Opacity = status.DebugWindowOpacity;
            }

            // Topmost
            if (status.DebugWindowIsTopmost)
            {
                // Only true is applied, so a stored false leaves the XAML Topmost value unchanged.
                this.Topmost = status.DebugWindowIsTopmost;
            }
        }

        /// <summary>
        /// Сохраняет позицию окна в конфигурацию
        /// </summary>
        private void SaveWindowPosition()
        {
            // Current is changed in place, and the save command of the view model, which was built
            // over the same service, is what persists it.
            var status = _configService.Current;

            status.DebugWindowLeft = this.Left;
            status.DebugWindowTop = this.Top;
            status.DebugWindowWidth = this.Width;
            status.DebugWindowHeight = this.Height;
            status.DebugWindowOpacity = this.Opacity;
            status.DebugWindowIsTopmost = this.Topmost;

            // Сохраняем конфигурацию
            _viewModel?.SaveConfigurationCommand?.Execute(null);
        }

        /// <summary>
        /// Обработчик закрытия окна
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Отменяем закрытие, вместо этого скрываем окно
            e.Cancel = true;
            // Cancelling keeps the window object alive so ShowWindow can show it again, because
            // WPF cannot show a window after it has closed.
            this.Hide();
            SaveWindowPosition();
        }

        /// <summary>
        /// Обработчик изменения позиции окна
        /// </summary>
        private void OnLocationChanged(object sender, EventArgs e)
        {
            SaveWindowPosition();
        }

        /// <summary>
        /// Обработчик изменения размера окна
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SaveWindowPosition();
        }

        /// <summary>
        /// Обработчик горячих клавиш
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F12 для переключения окна
            if (e.Key == Key.F12 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ToggleWindow();
                // Marking the key handled stops Ctrl+F12 from reaching other handlers. The return
                // also skips the Escape check.
                e.Handled = true;
                return;
            }

            // Escape для скрытия
            if (e.Key == Key.Escape)
            {
                this.Hide();
                SaveWindowPosition();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Показать окно
        /// </summary>
        public void ShowWindow()
        {
            this.Show();
            // Activate brings the window to the front and gives it focus after it is shown.
            this.Activate();
        }

        /// <summary>
        /// Скрыть окно
        /// </summary>
        public void HideWindow()
        {
            // Unlike the hide button and Escape, this path hides the window without saving its
            // position.
            this.Hide();
        }

        /// <summary>
        /// Переключить видимость окна
        /// </summary>
        public void ToggleWindow()
        {
            if (this.IsVisible)
                HideWindow();
            else
                ShowWindow();
        }

        /// <summary>
        /// Очистка ресурсов окна
        /// </summary>
        public void ShutdownWindow()
        {
            if (!_isClosing)
            {
                _isClosing = true;
                // Saves before detaching the handlers, while the window still has its current
                // geometry.
                SaveWindowPosition();

                // Removing OnClosing is what lets the Close below finish instead of being
                // cancelled and turned into a hide.
                this.Closing -= OnClosing;
                this.LocationChanged -= OnLocationChanged;
                this.SizeChanged -= OnSizeChanged;
                this.PreviewKeyDown -= OnPreviewKeyDown;

                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                }

                this.Close();
            }
        }
    }
}
