/*
 * Exposes a rocket animation engine to a data-bound view. Commands and the IsAnimationEnabled
 * switch call Start, Stop and CycleFlameColor on the engine. The engine's RocketStateChanged event
 * flows back into IsRocketActive and into whether each command can execute. Update passes frame
 * timing and canvas size to the engine only while animation is enabled, and GetState returns the
 * engine's render data. A shared disposed flag makes later calls do nothing once Dispose has run.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Most.NewYearAnimation.Commands;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IAnimationEngine _engine;
        private readonly AnimationConfig _config;
        /// <summary>
        /// Seeded from config in the constructor; while false, Update skips the engine entirely.
        /// </summary>
        private bool _isAnimationEnabled;
        /// <summary>
        /// Mirrors the value the engine last reported through RocketStateChanged and decides which
        /// of StartCommand and StopCommand can execute.
        /// </summary>
        private bool _isRocketActive;
        /// <summary>
        /// Set by Dispose; the public methods check it so calls made after disposal do nothing.
        /// </summary>
        private bool _isDisposed;
        private int _flameColorIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand StartCommand { get; private set; }
        public ICommand StopCommand { get; private set; }
        public ICommand ChangeFlameColorCommand { get; private set; }

        public bool IsAnimationEnabled
        {
            get => _isAnimationEnabled;
            set
            {
                // Only a real change notifies and starts or stops the engine, so assigning the
                // same value twice does not restart it.
                if (_isAnimationEnabled != value)
                {
                    _isAnimationEnabled = value;
                    OnPropertyChanged();
                    ApplyAnimationState();
                }
            }
        }

        public bool IsRocketActive
        {
            get => _isRocketActive;
            private set
            {
                if (_isRocketActive != value)
                {
                    _isRocketActive = value;
                    OnPropertyChanged();
                }
            }
        }

        public int FlameColorIndex
        {
            get => _flameColorIndex;
            private set
            {
                if (_flameColorIndex != value)
                {
                    _flameColorIndex = value;
                    OnPropertyChanged();
                }
            }
        }

        public MainViewModel(AnimationConfig config, IAnimationEngine engine)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));

            // Assigned to the field rather than the property, so construction neither raises
            // PropertyChanged nor starts the engine.
            _isAnimationEnabled = _config.IsAnimationEnabled;

            InitializeCommands();
            SubscribeToEngineEvents();
        }

        public void Start()
        {
            if (_isDisposed) return;
            _engine.Start();
        }

        public void Stop()
        {
            if (_isDisposed) return;
            _engine.Stop();
        }

        public void Update(double deltaTime, double canvasWidth, double canvasHeight)
        {
            if (!_isAnimationEnabled || _isDisposed) return;
            _engine.Update(deltaTime, canvasWidth, canvasHeight);
        }

        public RocketRenderData GetState()
        {
            // After disposal an empty render data object is returned instead of calling the
            // disposed engine.
            if (_isDisposed) return new RocketRenderData();
            return _engine.GetState();
        }

        private void InitializeCommands()
        {
            // Start is offered only while the rocket is inactive and Stop only while it is active,
            // so the two commands are never enabled together.
            StartCommand = new RelayCommand(_ => Start(), _ => !IsRocketActive && !_isDisposed);
            StopCommand = new RelayCommand(_ => Stop(), _ => IsRocketActive && !_isDisposed);
            ChangeFlameColorCommand = new RelayCommand(_ => CycleFlameColor(), _ => !_isDisposed);
        }

        private void SubscribeToEngineEvents()
        {
            _engine.RocketStateChanged += OnRocketStateChanged;
        }

        private void OnRocketStateChanged(bool isActive)
        {
            // Without the RaiseCanExecuteChanged calls below, bound controls would keep the
            // enabled state worked out before the rocket changed.
            IsRocketActive = isActive;
            ((RelayCommand)StartCommand).RaiseCanExecuteChanged();
            ((RelayCommand)StopCommand).RaiseCanExecuteChanged();
        }

        private void ApplyAnimationState()
        {
            if (_isAnimationEnabled)
                Start();
            else
                Stop();
        }

        private void CycleFlameColor()
        {
            if (_isDisposed) return;
            
            _engine.CycleFlameColor();
            // The index is read back from the engine rather than counted here, so the property
            // matches the engine's own current colour.
            FlameColorIndex = _engine.CurrentFlameColorIndex;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            // Repeated calls return early, so the engine is disposed at most once.
            if (_isDisposed) return;
            _isDisposed = true;
            
            if (_engine != null)
            {
                _engine.Dispose();
            }
        }
    }
}
