/*
 * Drives the snow animation through a view model that it builds from the given config and engine.
 * StartAsync and StopAsync forward to that view model, GetAnimationState reads a snapshot straight
 * from the engine for rendering, and Dispose releases the view model and then the engine.
 */
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.Interfaces;
using Most.NewYearAnimation.ViewModels;
using System;
using System.Threading.Tasks;

namespace Most.NewYearAnimation.Services.Core
{
    /// <summary>
    /// 雪花动画控制器实现 - 规则1: 只负责动画控制逻辑
    /// </summary>
    public class SnowAnimationController : ISnowAnimationController, IDisposable
    {
        private readonly SnowAnimationConfig _config;
        private readonly ISnowAnimationEngine _engine;
        private readonly SimplifiedMainViewModel _viewModel;
        private bool _isDisposed;

        public SnowAnimationController(SnowAnimationConfig config, ISnowAnimationEngine engine)
        {
            _config = config;
            _engine = engine;
            // The view model receives the same engine instance, so starting through the controller
            // and querying state both act on one engine.
            _viewModel = new SimplifiedMainViewModel(_config, _engine);
        }

        /// <summary>
        /// No await occurs, so the call completes synchronously; after Dispose it throws, whereas
        /// StopAsync just returns.
        /// </summary>
        public async Task StartAsync()
        {
            if (_isDisposed) throw new ObjectDisposedException(nameof(SnowAnimationController));
            _viewModel.StartAnimation();
        }

        public async Task StopAsync()
        {
            if (_isDisposed) return;
            _viewModel.StopAnimation();
        }

        public void UpdateSize(double width, double height)
        {
        }

        public SimplifiedMainViewModel GetViewModel() => _viewModel;

        /// <summary>
        /// 获取动画状态（用于渲染）
        /// </summary>
        public AnimationState GetAnimationState()
        {
            return _engine.GetAnimationState();
        }

        /// <summary>
        /// The controller disposes the engine it was given, so callers must not go on using that
        /// engine after this.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            
            _isDisposed = true;
            _viewModel?.Dispose();
            _engine?.Dispose();
        }
    }
}
