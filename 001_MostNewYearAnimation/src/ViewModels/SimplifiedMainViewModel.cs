/*
 * Exposes a snow animation engine to WPF bindings. The host calls StartAnimation, then
 * UpdateAnimation every frame with the elapsed time and canvas size, and finally StopAnimation.
 * The engine's snow-count and snowplow events feed TotalSnowInPiles and IsMachineRunning, which
 * raise PropertyChanged only when their values change. IsSnowEnabled pushes its changes to the
 * engine, and the configuration properties are read straight from the config object.
 */
using Most.NewYearAnimation.Commands;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services;
using Most.NewYearAnimation.Services.Core.Interfaces;
using Most.NewYearAnimation.Services.Engine;
using Most.NewYearAnimation.Services.Sound;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Most.NewYearAnimation.ViewModels
{
    public class SimplifiedMainViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ISnowAnimationEngine _engine;
        private readonly SnowAnimationConfig _config;

        private bool _isSnowEnabled;
        private bool _isMachineRunning;
        private int _totalSnowInPiles;
        private bool _isDisposed;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<double, double, double> SnowplowRequested;

        public ICommand CallSnowplowCommand { get; }

        public bool IsSnowEnabled
        {
            get => _isSnowEnabled;
            set
            {
                // An equal value neither reaches the engine nor raises PropertyChanged.
                if (_isSnowEnabled != value)
                {
                    _isSnowEnabled = value;
                    _engine.SetSnowEnabled(value);
                    OnPropertyChanged(nameof(IsSnowEnabled));
                }
            }
        }

        public bool IsMachineRunning
        {
            get => _isMachineRunning;
            private set
            {
                if (_isMachineRunning != value)
                {
                    _isMachineRunning = value;
                    OnPropertyChanged(nameof(IsMachineRunning));
                }
            }
        }

        public int TotalSnowInPiles
        {
            get => _totalSnowInPiles;
            private set
            {
                if (_totalSnowInPiles != value)
                {
                    _totalSnowInPiles = value;
                    OnPropertyChanged(nameof(TotalSnowInPiles));
                }
            }
        }

        // Конфигурационные свойства (только для чтения)
        public double FallSpeed => _config.FallSpeed;
        public int MaxSnowInPile => _config.MaxSnowInPile;
        public double MachineSpeed => _config.MachineSpeed;
        public double SwayAmplitude => _config.SwayAmplitude;
        public double SnowflakeBaseSize => _config.SnowflakeBaseSize;
        public int SnowflakesPerSecond => _config.SnowflakesPerSecond;
        public double AutoCallMachineThreshold => _config.AutoCallMachineThreshold;

        public SimplifiedMainViewModel(
            SnowAnimationConfig config,
            ISnowAnimationEngine engine = null)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            // Only a default engine receives this starting snow setting; an injected engine is
            // used as given and gets only the event subscriptions below.
            _isSnowEnabled = _config.IsSnowEnabled;

            _engine = engine ?? CreateDefaultEngine();

            // The command is enabled only while no snowplow is running.
            CallSnowplowCommand = new RelayCommand(
                _ => ForceCallSnowplow(),
                _ => !IsMachineRunning
            );

            _engine.TotalSnowCountChanged += OnTotalSnowCountChanged;
            _engine.SnowplowStateChanged += OnSnowplowStateChanged;
        }

        private ISnowAnimationEngine CreateDefaultEngine()
        {
            var engine = new SnowAnimationEngine(new SoundService());
            engine.Initialize(_config, null);
            // Snow is switched off on the engine only when the config disables it; otherwise the
            // engine keeps its own setting.
            if (!_config.IsSnowEnabled)
            {
                engine.SetSnowEnabled(false);
            }
            return engine;
        }

        public void StartAnimation()
        {
            _engine.Start();
        }

        public void StopAnimation()
        {
            _engine.Stop();
        }

        public void UpdateAnimation(double deltaTime, double canvasWidth, double canvasHeight)
        {
            _engine.Update(deltaTime, canvasWidth, canvasHeight);
        }

        public AnimationState GetAnimationState()
        {
            return _engine.GetAnimationState();
        }

        /// <summary>
        /// IsMachineRunning is set before the engine is asked, so repeated calls are ignored until
        /// the engine reports through SnowplowStateChanged that the run has ended.
        /// SnowplowRequested subscribers receive the fixed values -300, 1100 and 10.
        /// </summary>
        public void ForceCallSnowplow()
        {
            if (IsMachineRunning || _isDisposed)
                return;

            IsMachineRunning = true;
            _engine.RequestSnowplow();

            SnowplowRequested?.Invoke(
                -300,
                1100,
                10
            );
        }

        private void OnTotalSnowCountChanged(int count)
        {
            TotalSnowInPiles = count;
        }

        private void OnSnowplowStateChanged(bool isRunning)
        {
            IsMachineRunning = isRunning;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            // Disposes the engine whether it was created here or injected.
            _engine?.Dispose();
        }
    }
}
