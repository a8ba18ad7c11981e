/*
 * Wraps an animation engine for a view and exposes two change-notifying flags plus a command that
 * calls a vehicle. Start, stop, update and state queries pass straight to the engine.
 * IsVehicleRunning is set to true when a call starts, and the engine's VehicleStateChanged event
 * then keeps it in sync. Dispose disposes the engine.
 */
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services;
using Most.WomensDayAnimation.Services.Core.Interfaces;
using Most.WomensDayAnimation.Services.Engine;
using Most.WomensDayAnimation.Services.Rendering;
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Most.NewYearAnimation.Commands;

namespace Most.WomensDayAnimation.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Either injected or built with a new SoundService; Dispose disposes it in both cases.
        /// </summary>
        private readonly IAnimationEngine _engine;
        private readonly AnimationConfig _config;
        /// <summary>
        /// Seeded from the config only in the constructor; the setter does not write back to the
        /// config.
        /// </summary>
        private bool _isAnimationEnabled;
        private bool _isVehicleRunning;
        private bool _isDisposed;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<double, double, double> VehicleRequested;

        public ICommand CallVehicleCommand { get; }

        public bool IsAnimationEnabled
        {
            get => _isAnimationEnabled;
            set
            {
                if (_isAnimationEnabled != value)
                {
                    _isAnimationEnabled = value;
                    OnPropertyChanged(nameof(IsAnimationEnabled));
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
                    OnPropertyChanged(nameof(IsVehicleRunning));
                }
            }
        }

        /// <summary>
        /// A null config throws ArgumentNullException; a null engine falls back to
        /// CreateDefaultEngine.
        /// </summary>
        public MainViewModel(AnimationConfig config, IAnimationEngine engine = null)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));

            _isAnimationEnabled = _config.IsAnimationEnabled;
            _engine = engine ?? CreateDefaultEngine();

            // The command runs ForceCallVehicle and reports that it can execute only while no
            // vehicle is running.
            CallVehicleCommand = new RelayCommand(
                _ => ForceCallVehicle(),
                _ => !IsVehicleRunning
            );

            // This subscription lets the engine reset IsVehicleRunning when the vehicle finishes,
            // which makes the command available again.
            _engine.VehicleStateChanged += OnVehicleStateChanged;
        }

        private IAnimationEngine CreateDefaultEngine()
        {
            var soundService = new SoundService();
            return new AnimationEngine(soundService);
        }

        public void StartAnimation() => _engine.Start();
        public void StopAnimation() => _engine.Stop();
        public void UpdateAnimation(double deltaTime, double canvasWidth, double canvasHeight) =>
            _engine.Update(deltaTime, canvasWidth, canvasHeight);
        public AnimationState GetAnimationState() => _engine.GetAnimationState();

        public void ForceCallVehicle()
        {
            // Blocks a second request while one is running, and any request after disposal.
            if (IsVehicleRunning || _isDisposed) return;

            // The flag is set before the engine is asked, so a state change the engine reports
            // afterwards wins.
            IsVehicleRunning = true;
            _engine.RequestVehicle();

            var randomY = 1100;
            // Every call passes the same arguments (-300, 1100, 10), because randomY is a
            // constant.
            VehicleRequested?.Invoke(-300, randomY, 10);
        }

        private void OnVehicleStateChanged(bool isRunning)
        {
            IsVehicleRunning = isRunning;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            // Repeated calls do nothing, so the engine is disposed at most once.
            if (_isDisposed) return;
            _isDisposed = true;

            _engine?.Dispose();
        }
    }
}
