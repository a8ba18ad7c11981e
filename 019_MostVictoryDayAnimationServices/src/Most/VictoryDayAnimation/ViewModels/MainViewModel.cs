/*
 * Connects a view to an animation engine. Start, stop, per-frame update and state queries are
 * passed straight to the engine, while the view model tracks whether a vehicle is running. A
 * vehicle request sets IsVehicleRunning, asks the engine for a vehicle and raises
 * VehicleRequested. The engine's VehicleStateChanged event later writes that flag back. Property
 * setters raise PropertyChanged only when the value changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Most.NewYearAnimation.Commands;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services;
using Most.VictoryDayAnimation.Services.Core.Interfaces;
using Most.VictoryDayAnimation.Services.Engine;

namespace Most.VictoryDayAnimation.ViewModels
{
    /// <summary>
    /// Main ViewModel with support for vehicle control
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IAnimationEngine _engine;
        private readonly AnimationConfig _config;
        private bool _isAnimationEnabled;
        private bool _isVehicleRunning;
        private bool _isDisposed;

        public event Action<double, double, double> VehicleRequested;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand CallVehicleCommand { get; }

        public bool IsAnimationEnabled
        {
            get => _isAnimationEnabled;
            set
            {
                // Writing the same value raises no PropertyChanged, so bindings are not notified
                // on no-op writes.
                if (_isAnimationEnabled != value)
                {
                    _isAnimationEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsVehicleRunning
        {
            get => _isVehicleRunning;
            private set
            {
                if (_isVehicleRunning != value)
                {
                    _isVehicleRunning = value;
                    OnPropertyChanged();
                }
            }
        }

        public MainViewModel(AnimationConfig config, IAnimationEngine engine = null)
        {
            // A config is required and seeds the initial animation flag; without an engine
            // argument, one is built with a new SoundService.
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _isAnimationEnabled = _config.IsAnimationEnabled;
            _engine = engine ?? CreateDefaultEngine();

            // The command can execute only while no vehicle is running; ForceCallVehicle repeats
            // the check because it is also public.
            CallVehicleCommand = new RelayCommand(
                _ => ForceCallVehicle(),
                _ => !IsVehicleRunning);

            // This subscription is the only path that clears IsVehicleRunning after a run, so
            // without it the command would stay disabled.
            _engine.VehicleStateChanged += OnVehicleStateChanged;
        }

        private IAnimationEngine CreateDefaultEngine()
        {
            var soundService = new SoundService();
            return new AnimationEngine(soundService, null);
        }

        #region Public Methods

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
        /// Force start vehicle
        /// </summary>
        public void ForceCallVehicle()
        {
            // Prevents overlapping vehicle runs and requests after Dispose.
            if (IsVehicleRunning || _isDisposed)
                return;

            // The flag is set before the engine request, so the command's can-execute check sees a
            // running vehicle at once.
            IsVehicleRunning = true;
            _engine.RequestVehicle();
            
            // Subscribers get the fixed values -300, 1100 and 10 on every request.
            VehicleRequested?.Invoke(-300, 1100, 10);
        }

        public void StopAnimationImmediate()
        {
            _engine.StopImmediate();
        }

        #endregion

        #region Private Methods

        private void OnVehicleStateChanged(bool isRunning)
        {
            IsVehicleRunning = isRunning;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Repeat calls do nothing. Among the public methods, only ForceCallVehicle checks the
            // disposed flag.
            if (_isDisposed) return;

            _isDisposed = true;
            _engine?.Dispose();
        }

        #endregion
    }
}
