/*
 * Disposable contract with async start and stop, a size update, and getters for a MainViewModel
 * and the Core.Interfaces AnimationState.
 */
using Most.WomensDayAnimation.Services.Core.Interfaces;
using Most.WomensDayAnimation.ViewModels;
using System;
using System.Threading.Tasks;

namespace Most.WomensDayAnimation.Services.Core
{
	public interface IAnimationController : IDisposable
	{
		Task StartAsync();
		Task StopAsync();
		void UpdateSize(double width, double height);
		MainViewModel GetViewModel();
		AnimationState GetAnimationState();
	}
}
