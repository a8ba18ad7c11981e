/*
 * Wraps an engine it is given and a MainViewModel it builds from the same config and engine. Start
 * and stop go to the view model and state queries go to the engine.
 */
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services.Core.Interfaces;
using Most.WomensDayAnimation.ViewModels;
using System;
using System.Threading.Tasks;

namespace Most.WomensDayAnimation.Services.Core
{
	public class AnimationController : IAnimationController
	{
		private readonly AnimationConfig _config;
		private readonly IAnimationEngine _engine;
		private readonly MainViewModel _viewModel;
		private bool _isDisposed;

		public AnimationController(AnimationConfig config, IAnimationEngine engine)
		{
			_config = config;
			_engine = engine;
			_viewModel = new MainViewModel(_config, _engine);
		}

		public async Task StartAsync()
		{
			// Because the method is async, this exception is stored in the returned task and
			// appears only when that task is awaited.
			if (_isDisposed)
				throw new ObjectDisposedException(nameof(AnimationController));

			_viewModel.StartAnimation();
		}

		public async Task StopAsync()
		{
			if (_isDisposed)
				return;

			_viewModel.StopAnimation();
		}

		public void UpdateSize(double width, double height) { }

		public MainViewModel GetViewModel() => _viewModel;

		public AnimationState GetAnimationState() => _engine.GetAnimationState();

		public void Dispose()
		{
			if (_isDisposed)
				return;

			_isDisposed = true;

			// The engine passed to the constructor is disposed here too, so callers must not use
			// it afterwards.
			_viewModel?.Dispose();
			_engine?.Dispose();
		}

	}
}
