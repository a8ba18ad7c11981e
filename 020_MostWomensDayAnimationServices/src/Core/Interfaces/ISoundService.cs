/*
 * Disposable sound contract covering async load with a success result, fade-in playback to a
 * target volume, faded or immediate stop, and volume changes.
 */
using System;
using System.Threading.Tasks;

namespace Most.WomensDayAnimation.Services.Core.Interfaces
{
	public interface ISoundService : IDisposable
	{
		Task<bool> LoadAsync(string soundPath);
		void PlayWithFade(double targetVolume, double fadeInDuration);
		void StopWithFade(double fadeOutDuration);
		void StopImmediate();
		void SetVolume(double volume);

		bool IsLoaded { get; }
		bool IsPlaying { get; }
	}
}
